/*
 * Gathers small shared helpers: reading and writing rows of the dbo.u_vipini settings table by
 * name, and deleting a folder tree.
 */
using System;
using dbx = lanvevel;
using System.IO;
using System.Data.SqlClient;

namespace quariria.helpers
{
    public static class GeneralFunctions
    {
        /// <summary>
        /// True only when the stored procedure's scalar result is exactly 1.
        /// </summary>
        public static bool CheckVipIni(string name) => dbx.DatabaseExtensions.Scaler<int>("exec dbo.CheckVipIni", null, name) == 1;

        public static string GetVipIni(string name)
        {
            // Returned unchanged when no row matches; when several rows match, the last one read
            // wins.
            string returnValue = "NO CODE";

            dbx.DatabaseExtensions.with(@"SELECT [code2run] FROM dbo.u_vipini WHERE [name]=@a AND [value]=''1'' AND [status]= 0", "@a varchar(100)", rdr => 
                returnValue = dbx.DatabaseExtensions.AsString("code2run", rdr), name);

            return returnValue;
        }

        public static void SetVipIniValue(string name, string value, string code2run = "")
        {
            // A null, empty or whitespace code2run leaves the stored code2run column as it is and
            // updates only the value.
            if (string.IsNullOrWhiteSpace(code2run))
                dbx.DatabaseExtensions.Update(
                        @"update dbo.u_vipini set [value] = @value where name = @name",
                        dbx.DatabaseExtensions.Varchar("@value", value), 
                        dbx.DatabaseExtensions.Varchar("@name", name)
                    );
            else
                dbx.DatabaseExtensions.Update(
                        @"update dbo.u_vipini set [value] = @value, [code2run] = @code2run where name = @name",
                        dbx.DatabaseExtensions.Varchar("@value", value), 
                        dbx.DatabaseExtensions.Varchar("@name", name), 
                        dbx.DatabaseExtensions.Varchar("@code2run", code2run)
                    );
        }

        public static void DeleteDirectory(string path)
        {
            // Subfolders are deleted depth-first, before the folder itself.
            var folders = Directory.GetDirectories(path);

            foreach (var directory in folders)
            {
                DeleteDirectory(directory);
            }

            // Each of the two caught failure types gets one retry of the same call; a second
            // failure propagates to the caller.
            try
            {
                Directory.Delete(path, true);
            }
            catch (IOException)
            {
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException)
            {
                Directory.Delete(path, true);
            }
        }
    }
}
