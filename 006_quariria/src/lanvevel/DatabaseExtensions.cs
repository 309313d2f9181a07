using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace lanvevel
{
    /// <summary>
    /// Running SQL on the application database (DatabaseConnector) and reading its rows.
    /// "with" takes the SQL text, a T-SQL declaration of its parameters ("@id int, @name
    /// varchar(max)") and their values in the same order; the text then runs through
    /// sp_executesql, so quotes inside it are doubled. With no declaration, values given go in
    /// order to the procedure that the text calls ("exec dbo.Proc").
    /// </summary>
    public static class DatabaseExtensions
    {
        #region with

        public static int with(this string sql, string paramDecl, Action<IDataReader> row, params object[] values)
        {
            return Run(sql, null, paramDecl, row, values);
        }

        public static int with(this string sql, string paramDecl, params object[] values)
        {
            return Run(sql, null, paramDecl, null, values);
        }

        public static int with(this string sql, Action<IDataReader> row, params object[] values)
        {
            return Run(sql, null, null, row, values);
        }

        public static int with(this string sql, SqlTransaction transaction, string paramDecl, params object[] values)
        {
            return Run(sql, transaction, paramDecl, null, values);
        }

        public static int with(this string sql, SqlTransaction transaction, string paramDecl, Action<IDataReader> row, params object[] values)
        {
            return Run(sql, transaction, paramDecl, row, values);
        }

        /// <summary>
        /// The first column of the first row, or the default of T when there is none.
        /// </summary>
        public static T Scaler<T>(string sql, string paramDecl, params object[] values)
        {
            T result = default(T);
            bool first = true;
            Run(sql, null, paramDecl, r => { if (first) result = ConvertTo<T>(r.GetValue(0)); first = false; }, values);
            return result;
        }

        /// <summary>
        /// Rows read when a row callback is given, else the rows affected.
        /// </summary>
        private static int Run(string sql, SqlTransaction transaction, string paramDecl, Action<IDataReader> row, object[] values)
        {
            values = values ?? new object[] { null };
            string text = sql;
            if (!string.IsNullOrWhiteSpace(paramDecl))
            {
                string[] names = Regex.Matches(paramDecl, @"@\w+").Cast<Match>().Select(m => m.Value).ToArray();
                text = "exec sp_executesql N'" + sql + "', N'" + paramDecl + "'" + string.Concat(values.Select((v, i) => ", " + names[i] + " = @p" + i));
            }
            else if (values.Length > 0)
            {
                text = sql + " " + string.Join(", ", values.Select((v, i) => "@p" + i));
            }
            SqlConnection connection = transaction == null ? DatabaseConnector.Connection() : null;
            try
            {
                using (SqlCommand command = new SqlCommand(text, transaction?.Connection ?? connection, transaction))
                {
                    for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, ParameterValue(values[i]));
                    return Read(command, row);
                }
            }
            finally
            {
                connection?.Dispose();
            }
        }

        /// <summary>
        /// A list item (IIdentifiable) goes as its id, a date never set (DateTime.MinValue) and
        /// null as NULL.
        /// </summary>
        private static object ParameterValue(object value)
        {
            if (value is IIdentifiable item) value = item.Id;
            if (value is DateTime date && date == DateTime.MinValue) value = null;
            return value ?? DBNull.Value;
        }

        private static int Read(SqlCommand command, Action<IDataReader> row)
        {
            if (row == null) return command.ExecuteNonQuery();
            int count = 0;
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    row(reader);
                    count++;
                }
            }
            return count;
        }

        #endregion

        #region SqlParameter forms

        public static SqlParameter NewParameter(this string name, SqlDbType type, object value, int size = -1, ParameterDirection direction = ParameterDirection.Input)
        {
            SqlParameter parameter = new SqlParameter(name, type) { Value = value ?? DBNull.Value, Direction = direction };
            if (size != -1 || type == SqlDbType.VarChar || type == SqlDbType.NVarChar || type == SqlDbType.VarBinary) parameter.Size = size;
            return parameter;
        }

        public static SqlParameter Varchar(this string name, string value, int size = -1, ParameterDirection direction = ParameterDirection.Input)
        {
            return NewParameter(name, SqlDbType.VarChar, value, size, direction);
        }

        /// <summary>
        /// Runs the text; the rows affected.
        /// </summary>
        public static int Update(this string sql, params SqlParameter[] parameters)
        {
            return Command(sql, CommandType.Text, parameters, c => c.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the text and hands each row to the callback. The flag is accepted from callers; it
        /// changes nothing here.
        /// </summary>
        public static void Select(this string sql, Action<IDataReader> row, bool flag = false, params SqlParameter[] parameters)
        {
            Command(sql, CommandType.Text, parameters, c => Read(c, row));
        }

        /// <summary>
        /// Runs the stored procedure and hands each row to the callback.
        /// </summary>
        public static void Execute(this string procName, Action<IDataReader> row, params SqlParameter[] parameters)
        {
            Command(procName, CommandType.StoredProcedure, parameters, c => Read(c, row));
        }

        /// <summary>
        /// Runs the stored procedure; its first value as an int (the new id), or null.
        /// </summary>
        public static int? ExecuteScalar(this string procName, params SqlParameter[] parameters)
        {
            return Command(procName, CommandType.StoredProcedure, parameters, c => ConvertTo<int?>(c.ExecuteScalar()));
        }

        private static T Command<T>(string text, CommandType type, SqlParameter[] parameters, Func<SqlCommand, T> run)
        {
            using (SqlConnection connection = DatabaseConnector.Connection())
            using (SqlCommand command = new SqlCommand(text, connection) { CommandType = type })
            {
                if (parameters != null) command.Parameters.AddRange(parameters);
                return run(command);
            }
        }

        /// <summary>
        /// A scope that the connections opened inside it join.
        /// </summary>
        public static TransactionScope NewTransaction(TransactionScopeOption option)
        {
            return new TransactionScope(option, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted });
        }

        /// <summary>
        /// The date as a quoted T-SQL literal that reads the same whatever the server's language.
        /// </summary>
        public static string sql(this DateTime d)
        {
            return "'" + d.ToString("yyyyMMdd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }

        #endregion

        #region reading rows

        /// <summary>
        /// The column's value as T; null gives the default of T.
        /// </summary>
        public static T to<T>(this string column, IDataRecord r)
        {
            return ConvertTo<T>(r[column]);
        }

        public static T to<T>(this IDataRecord r, string column)
        {
            return ConvertTo<T>(r[column]);
        }

        /// <summary>
        /// The column as text, "" for null.
        /// </summary>
        public static string AsString(this string column, IDataRecord r)
        {
            return ConvertTo<string>(r[column]) ?? "";
        }

        public static string AsString(this IDataRecord r, string column)
        {
            return column.AsString(r);
        }

        /// <summary>
        /// A raw value (r["col"]) as T; null gives the default of T.
        /// </summary>
        public static T GetField<T>(this object value)
        {
            return ConvertTo<T>(value);
        }

        public static bool HasColumn(this IDataRecord r, string name)
        {
            for (int i = 0; i < r.FieldCount; i++)
                if (string.Equals(r.GetName(i), name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// The value as text escaped for XML, or null for a null value.
        /// </summary>
        public static string GetValueForXml(this IDataRecord r, int ordinal)
        {
            object value = r.GetValue(ordinal);
            if (value == null || value is DBNull) return null;
            if (value is DateTime) return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            if (value is byte[]) return Convert.ToBase64String((byte[])value);
            return SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static T ConvertTo<T>(object value)
        {
            if (value == null || value is DBNull) return default(T);
            if (value is T) return (T)value;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) return (T)Enum.ToObject(type, value);
            if (type == typeof(string)) return (T)(object)value.ToString();
            return (T)Convert.ChangeType(value, type);
        }

        #endregion
    }
}
