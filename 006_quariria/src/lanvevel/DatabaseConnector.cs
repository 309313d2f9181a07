using System;
using System.Configuration;
using System.Data.SqlClient;

namespace lanvevel
{
    /// <summary>
    /// Where the application database is: the "quariria" entry under connectionStrings in the
    /// running program's config file.
    /// </summary>
    public class DatabaseConnector
    {
        public const string ConnectionStringName = "quariria";

        /// <summary>
        /// The connection string, pointed at another database on the same server when a name is
        /// given.
        /// </summary>
        public static string ConnectionString(string database = null)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            if (settings == null)
                throw new InvalidOperationException("No connectionStrings entry named \"" + ConnectionStringName + "\" in " + AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            if (database == null) return settings.ConnectionString;
            return new SqlConnectionStringBuilder(settings.ConnectionString) { InitialCatalog = database }.ConnectionString;
        }

        /// <summary>
        /// An open connection to the application database; the caller disposes it.
        /// </summary>
        public static SqlConnection Connection(string database = null)
        {
            SqlConnection connection = new SqlConnection(ConnectionString(database));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The logged-in user, written to the audit columns; the host sets it at login.
        /// </summary>
        public static string UserName { get; set; } = Environment.UserName;

        /// <summary>
        /// Whether documents are kept in databases of their own; the host sets it.
        /// </summary>
        public static bool IsELLERAInstance { get; set; }

        public static bool DatabaseExists(string name)
        {
            return DatabaseExtensions.Scaler<int?>("select db_id(@name)", "@name sysname", name) != null;
        }

        public static void CreateDatabase(string name)
        {
            "declare @sql nvarchar(max) = N''create database '' + quotename(@name); exec (@sql)".with("@name sysname", name);
        }
    }
}
