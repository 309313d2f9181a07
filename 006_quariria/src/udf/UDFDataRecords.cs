/*
 * Loads the result of a SQL query into memory as rows of strings and gives typed access to each
 * field by name. UDFDataRecords runs the query, registers the column names from the first row, and
 * wraps each row array in a DataRecord. Each DataRecord points back to the shared DataRecords for
 * the column map. A database NULL is stored as an empty string, which the typed getters read as
 * zero, false or null. A small extension class converts CopyForward values to and from one-letter
 * codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace quariria.udf
{
    public static class CopyForwardExtension
    {
        /// <summary>
        /// Writes None as N and PreviousVisit as Y; any other value falls to the default and
        /// becomes E.
        /// </summary>
        public static string toString(this CopyForward copyForward)
        {
            switch(copyForward)
            {
                case CopyForward.None:
                    return "N";
                case CopyForward.PreviousVisit:
                    return "Y";
                default:
                    return "E";
            }
        }

        public static CopyForward toCopyForward(this string copyForward)
        {
            // Inverse of toString. Any string other than "N" or "Y", including null, maps to
            // PreviousEntry.
            return copyForward == "N" ? CopyForward.None : copyForward == "Y" ? CopyForward.PreviousVisit : CopyForward.PreviousEntry;
        }
    }

    public class DataRecords : IEnumerable
    {
        /// <summary>
        /// Number of columns registered so far; it is also the index that the next AddColumn
        /// assigns.
        /// </summary>
        public int NumColumns;
        /// <summary>
        /// Maps the lower-cased column name to its array index and is shared by every DataRecord in
        /// the set.
        /// </summary>
        public Dictionary<string, int> Columns;
        public List<DataRecord> Data;

        public static DataRecords UDFDataRecords(string query)
        {
            DataRecords udfdr = new DataRecords();

            // The connection comes from lanvevel.DatabaseConnector and is closed in the finally
            // block through cmd.Connection, whether reading succeeds or throws.
            SqlConnection con = lanvevel.DatabaseConnector.Connection();

            SqlCommand cmd = new SqlCommand(query, con);
            // Gives the query up to 300 seconds, the unit of CommandTimeout, before it times out.
            cmd.CommandTimeout = 300;
            IDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                bool firstRow = true;
                int numFields = 0;
                while (reader.Read())
                {
                    // Columns are registered from the first row, so a query that returns no rows
                    // leaves Columns empty and NumColumns at 0.
                    if (firstRow)
                    {
                        numFields = reader.FieldCount;
                        for (int i = 0; i < numFields; i++)
                        {
                            udfdr.AddColumn(reader.GetName(i));
                        }
                        firstRow = false;
                    }
                    string[] row = new string[numFields];
                    for (int i = 0; i < numFields; i++)
                    {
                        // NULL becomes an empty string, which the getters treat as zero, false or
                        // null; any other value is stored in its ToString form under the current
                        // culture.
                        row[i] = reader.IsDBNull(i) ? "" : reader[i].ToString();
                    }
                    udfdr.Add(row);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                cmd.Connection.Close();
            }

            return udfdr;
        }

        public DataRecords()
        {
            NumColumns = 0;
            Columns = new Dictionary<string, int>();
            Data = new List<DataRecord>();
        }

        public void AddColumn(string name)
        {
            // Names are lower-cased before they are stored, so two columns that differ only in
            // case collide and Dictionary.Add throws. Lookups in DataRecord do not lower-case, so
            // callers must pass lower-case names or get KeyNotFoundException.
            Columns.Add(name.ToLower(), NumColumns);
            NumColumns++;
        }

        public void Add(string[] values)
        {
            // The record keeps this array itself, so Set changes it in place.
            Data.Add(new DataRecord(this, values));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Data.GetEnumerator();
        }
    }

    public class DataRecord
    {
        private DataRecords _udfDataRecords;
        private string[] _data;

        public DataRecord(DataRecords udfDataRecords, string[] data)
        {
            _udfDataRecords = udfDataRecords;
            _data = data;
        }

        /// <summary>
        /// Returns true only when the stored text actually changes; an unknown field name throws
        /// KeyNotFoundException.
        /// </summary>
        public bool Set(string fieldName, string data)
        {
            int column = _udfDataRecords.Columns[fieldName];
            if (_data[column] == data)
            {
                return false;
            }
            _data[column] = data;
            return true;
        }

        public bool Has(string fieldName)
        {
            return _udfDataRecords.Columns.ContainsKey(fieldName);
        }

        public decimal Decimal(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            // Empty text reads as 0, and any other text must parse as a decimal in the current
            // culture or decimal.Parse throws; the other numeric getters follow the same pattern,
            // and the Null variants return null for empty text.
            return data == "" ? 0 : decimal.Parse(data);
        }

        public decimal? DecimalNull(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            return data == "" ? null : (decimal?)decimal.Parse(data);
        }

        public int Int(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            return data == "" ? 0 : int.Parse(data);
        }

        public int? IntNull(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            return data == "" ? null : (int?)int.Parse(data);
        }

        public short Short(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            return data == "" ? (short)0 : short.Parse(data);
        }

        public short? ShortNull(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            return data == "" ? null : (short?)short.Parse(data);
        }

        public byte Byte(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            return data == "" ? (byte)0 : byte.Parse(data);
        }

        public byte? ByteNull(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            return data == "" ? null : (byte?)byte.Parse(data);
        }

        public bool IntBool(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            // True only when the text parses to exactly 1; empty text and any other number give
            // false, and non-numeric text throws.
            return data != "" && int.Parse(data) == 1;
        }

        public bool ByteBool(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            return data != "" && byte.Parse(data) == 1;
        }

        public string String(string fieldName)
        {
            // Returns the raw text, which is empty for a database NULL.
            return _data[_udfDataRecords.Columns[fieldName]];
        }

        public DateTime? DateTimeNull(string fieldName)
        {
            string data = _data[_udfDataRecords.Columns[fieldName]];
            // Parsed with DateTime.Parse under the current culture; empty text gives null.
            return data == "" ? null : (DateTime?)DateTime.Parse(data);
        }
    }
}
