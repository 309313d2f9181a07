/*
 * Turns the SQL mapped to a concept into XML for patient export, with root and row element names
 * chosen by the caller. It shares fetching, screening and logging with DataStoreHelper and uses
 * the condition handler factory passed in. Each value element is named after its column.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using lanvevel;

namespace quariria.ext
{
    class PatientExportDataStore : DataStoreHelper, IDataStore
    {
        readonly IConditionHandlerFactory _conditionFactory;
        readonly string _rootNodeName;
        readonly string _rowNodeName;

        public PatientExportDataStore(IConditionHandlerFactory conditions, string rootNodeName, string rowNodeName)
        {
            _conditionFactory = conditions;
            this._rootNodeName = rootNodeName;
            this._rowNodeName = rowNodeName;
        }

        public virtual string GetDataAsXml(string conceptId)
        {
            string sqlToSend = GetSql(conceptId, _conditionFactory);

            var outputDoc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement(_rootNodeName));

            if (IsSqlValid(sqlToSend))
            {
                DatabaseExtensions.with(
                    sqlToSend,
                    "",
                    r =>
                    {
                        var cn = outputDoc.Root;

                        IEnumerable ieToAdd;
                        // With a row name, each row is wrapped in its own element. Without one,
                        // the column elements of every row go straight under the root, so two rows
                        // of A,B give A,B,A,B.
                        if (!string.IsNullOrEmpty(_rowNodeName))
                        {
                            var rows = RowAsElement(r);
                            ieToAdd = rows;
                        }
                        else
                        {
                            ieToAdd = ElementsEnumerator(r);
                        }

                        // Add enumerates the lazy column sequence right away, while the reader is
                        // still on this row.
                        cn.Add(ieToAdd);
                    });
            }
            else
            {
                if (string.IsNullOrEmpty(sqlToSend))
                {
                    LogMe("Unmapped Concept", conceptId, "PatientExport");
                }
                else
                {
                    LogMe("Invalid Sql " + conceptId, sqlToSend, "PatientExport");
                }
            }

            return outputDoc.ToString();
        }

        IEnumerable<XNode> RowAsElement(System.Data.IDataReader reader)
        {
            var row = new XDocument();
            row.AddFirst(new XElement(_rowNodeName));
            row.Root.Add(ElementsEnumerator(reader));
            return row.Nodes();
        }

        IEnumerable ElementsEnumerator(System.Data.IDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // A column name that isn't a valid XML name makes this constructor throw. Null
                // values become empty text.
                yield return new XElement(reader.GetName(i), (reader.GetValueForXml(i) ?? "").ToString());
            }
        }
    }
}
