/*
 * Runs the SQL that the database maps to a concept id and turns the result rows into an XML
 * string. DataStoreHelper fetches the mapped SQL, fills its placeholders through the condition
 * handler, screens the text and logs problems. DataStore uses these steps in GetDataAsXml, which
 * returns a document with a Data root even when the SQL is missing or rejected, leaving that root
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using quariria.helpers;
using lanvevel;

namespace quariria.ext
{
    abstract class DataStoreHelper
    {
        internal virtual void LogMe(string logTitle, string fullDescription, string module)
        {
            DatabaseExtensions.with(
                "exec dbo.AddToHisoLog",
                "",
                logTitle,
                fullDescription,
                module);
        }

        /// <summary>
        /// A case-insensitive substring test: empty SQL, or text containing any of the four listed
        /// phrases, fails. For example 'drop table x' fails because its upper case contains 'DROP
        /// '.
        /// </summary>
        internal virtual bool IsSqlValid(string sqlTotest)
        {
            return !string.IsNullOrEmpty(sqlTotest) &&
                   !sqlTotest.ToUpper().Contains("DROP ") &&
                   !sqlTotest.ToUpper().Contains("TRUNCATE ") &&
                   !sqlTotest.ToUpper().Contains("DELETE TOP") &&
                   !sqlTotest.ToUpper().Contains("DELETE FROM");
        }

        internal virtual string GetSql(string conceptId, IConditionHandlerFactory conditionFactory)
        {
            string sql = string.Empty;
            // Each row passed to the callback overwrites sql, so the last row's SQL_TO_RUN wins
            // and a result with no rows leaves it empty.
            DatabaseExtensions.with(
                "exec dbo.GetWebtags",
                "",
                r => sql = DatabaseExtensions.to<string>("SQL_TO_RUN", r),
                conceptId,
                conditionFactory.Module.ToString());

            return conditionFactory.GetConditionObject().ReplaceConditions(sql);
        }
    }

    class DataStore : DataStoreHelper, IDataStore
    {
        readonly IConditionHandlerFactory _conditionFactory;

        public DataStore(IConditionHandlerFactory conditions)
        {
            _conditionFactory = conditions;
        }

        public virtual string GetDataAsXml(string conceptId)
        {
            string sqlToSend = GetSql(conceptId, _conditionFactory);

            var outputDoc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement("Data"));

            if (IsSqlValid(sqlToSend))
            {
                DatabaseExtensions.with(
                    sqlToSend,
                    "",
                    r => { outputDoc.Root.Add(RowAsElement(r)); });
            }
            else
            {
                // Empty SQL means the concept had no mapping or its condition handler returned
                // nothing.
                if (string.IsNullOrEmpty(sqlToSend))
                {
                    LogMe("Unmapped Concept", conceptId, "Other");
                }
                else
                {
                    LogMe("Invalid Sql " + conceptId, sqlToSend, "Other");
                }
            }

            return outputDoc.ToString();
        }

        IEnumerable<XNode> RowAsElement(IDataReader reader)
        {
            var row = new XDocument();
            row.AddFirst(new XElement("Row"));

            // Each row becomes a Row element with one Column element per field, carrying the field
            // name as an attribute. Null values are written as empty text.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var column = new XElement("Column", new XAttribute("name", reader.GetName(i)));
                column.Value = (reader.GetValueForXml(i) ?? "").ToString();
                row.Root.Add(column);
            }

            return row.Nodes();
        }
    }
}
