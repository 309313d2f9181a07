/*
 * Reads and writes named rows in dbo.s_BpSettings, either as text from [Value] or as raw bytes
 * from [ValueAsBinary]. Both getters share GetSqlStatement, which only matches rows with status 0.
 * The binary update changes the named row whatever its status and stamps the modifier and update
 * time.
 */
using System.Linq;
using quariria.application;
using System.Data.SqlClient;
using System.Data;
using quariria.model;
using lanvevel;

namespace quariria.setup
{
	public static class BpSettings
	{
		public static byte[] GetBinaryValueOf(string settingName)
		{
			byte[] byteArray = null;
			// The callback runs once per returned row, so the last active row wins; with no match
			// the method returns null.
			DatabaseExtensions.Select(GetSqlStatement(true), r => byteArray = r.to<byte[]>("ValueAsBinary"), parameters: new SqlParameter[] { DatabaseExtensions.NewParameter("@name", SqlDbType.VarChar, settingName) });

			return byteArray;
		}

		public static string GetValueOf(string settingName)
		{
			string returnValue = null;
			DatabaseExtensions.Select(GetSqlStatement(false), r => returnValue = r.AsString("Value"), parameters: new SqlParameter[] { DatabaseExtensions.NewParameter("@name", SqlDbType.VarChar, settingName) });

			return returnValue;
        }

        private static string GetSqlStatement(bool isBinary)
        {
            // Only the column name changes with isBinary; the setting name is always passed as the
            // @name parameter.
            return "SELECT " + (isBinary ? "[ValueAsBinary]" : "[Value]") + " FROM [dbo].[s_BpSettings] WHERE [Name] = @name AND [status] = 0";
        }

        public static void UpdateBinaryValueOf(string settingName, byte[] byteArray, string modifier)
        {
            DatabaseExtensions.Update(
                @"Update [dbo].[s_BpSettings] SET [ValueAsBinary] = @value, [updated] = getdate(), [modifier] = @modifier WHERE [Name] = @name",
                DatabaseExtensions.NewParameter("@name", SqlDbType.VarChar, settingName, 100),
                DatabaseExtensions.NewParameter("@value", SqlDbType.VarBinary, byteArray, byteArray == null ? -1 : byteArray.Length),    
                DatabaseExtensions.Varchar("@modifier", modifier, 100));
        }
    }
}
