using quariria.documents;
using quariria.viewinterfaces;
using lanvevel;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

namespace quariria.ext
{
    /// <summary>
    /// Provides patient export helper methods
    /// </summary>
    public static class PatientExportHelper
    {
        /// <summary>
        /// Gets all patient ids that should be exported doesn't take into account patient selectable patient fields
        /// </summary>
        public static List<int> GetAllPatientsForExport()
        {
            // Only masters with status 0 and type 'P' are returned; an empty list means nothing
            // qualifies and is not an error.
            var allPatientIds = new List<int>();

            $@"select masterid from dbo.u_master where [status] = 0 and [type] = 'P'"
            .with("", dr => allPatientIds.Add(DatabaseExtensions.to<int>("masterid", dr)));

            return allPatientIds;
        }

        internal static string GetPatientName(int patientId)
        {
            // Stays empty when the procedure returns no row; with several rows the last one wins.
            var patientName = "";
            $"exec [dbo].[GetPatientDetailsById]"
            .with("", dr => patientName = $"{(DatabaseExtensions.to<string>("SURNAME", dr) ?? "").Trim()}, {(DatabaseExtensions.to<string>("FirstNames", dr) ?? "").Trim()}"
                , patientId);

            return patientName;
        }

        internal static int GetPresetProviderId(int internalFlag)
        {
            // Left at 0 when the procedure returns no row.
            int providerId = 0; // 0 = unassigned, see u_uoption
            $"exec [dbo].[PE_AddImportProvider]"
            .with("", rdr => providerId = DatabaseExtensions.to<int>("ProviderIdToUse", rdr), null, internalFlag);

            return providerId;
        }

        internal static int GetLaboratoryId(string name, LabType role)
        {
            var labId = 0;
            "SELECT [um].[masterID] FROM [dbo].[u_master] um WHERE [um].[type] = ''O'' AND [um].[role]\t= @role AND [um].[name]\t= @name AND [um].[status]\t= 0"
            .with("@role varchar(100),@name varchar(100)", r => labId = DatabaseExtensions.to<int>("masterID", r), role.ToString(), name);

            // Any id below 1 means no matching active organisation was found, so one is created
            // with the same name and role.
            if (labId < 1)
            {
                "exec [dbo].[CreateOrganisationWithName]"
                .with("", r => int.TryParse(r.GetValue(0).ToString(), out labId), name, role.ToString(), null, GetLoggedInUserName(), null, null);
            }

            return labId;
        }

        /// <summary>
        /// Checks whether the laboratory exists.
        /// </summary>
        /// <param name="labId">The pathology laboratory identifier.</param>
        /// <param name="role">The role.</param>
        internal static bool CheckLabExists(int labId, LabType role)
        {
            var exists = false;
            "IF EXISTS(SELECT * FROM [dbo].[u_master] um with(nolock) WHERE [um].[masterID] = @id AND [um].[type] = ''O'' AND [um].[role] = @role) SELECT 1 AS [Exists] ELSE SELECT 0 AS [Exists];"
            .with("@id int,@role varchar(100)", rdr => exists = DatabaseExtensions.to<int>("Exists", rdr) == 1, labId, role.ToString());

            return exists;
        }

        /// <summary>
        /// Gets the logged in user id.
        /// </summary>
        internal static int? GetLoggedInUserId()
        {
            // TryParse leaves 0 on a missing or non-numeric value, which the next line maps to
            // null along with negatives.
            int userId;
            int.TryParse(Statics.Property.Get("{CURRENTUSERID}"), out userId);
            return userId <= 0 ? null : (int?)userId;
        }

        internal static string GetLoggedInUserName()
        {
            return Statics.Property.Get("{CURRENTUSERFULLNAME}");
        }

        internal static int GetPresetUserId()
        {
            // Stays 0 when no preset user with those initials exists.
            int uid = 0;
            "SELECT TOP\t1 [uu].[uoptionID] FROM [dbo].[u_uoption] uu WHERE [uu].[preset] = 1 AND [uu].[initials] = 'EU001'"
            .with("", r => uid = DatabaseExtensions.to<int>("uoptionID", r));

            return uid;
        }

        /// <summary>
        /// Saves binary content as an image in the Practice Map Centre
        /// </summary>
        /// <param name="content">Base 64 encoded String containing binary data</param>
        /// <param name="patientId">The patient id</param>
        /// <param name="imageId">Action to invoke when an image has been saved, containing the ID of the Map Centre Image</param>
        internal static void SaveContentAsImage(string content, int patientId, Action<int?> imageId)
        {
            // The callback is still invoked with null so callers always receive a result.
            if (string.IsNullOrEmpty(content))
            {
                imageId(null);
                return;
            }

            // Content that starts with an RTF header is stored as UTF-8 text; anything else must
            // be valid Base64 or FromBase64String throws.
            byte[] bytes = content.StartsWith("{\\RTF1", System.StringComparison.OrdinalIgnoreCase)
                ? System.Text.Encoding.UTF8.GetBytes(content) // When exporting RTF from the server, VIP will have already converted this to RTF, return as it is
                : Convert.FromBase64String(content);

            // Falls back to RTF when the MIME type cannot be detected; upper-cased to match the
            // switch labels.
            string fileExt = (Letters.GetMimeTypeAsExtension(bytes) ?? "rtf").ToUpper();
            var tmpFile = $@"{System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(System.IO.Path.GetRandomFileName(), fileExt))}";
            System.IO.File.WriteAllBytes(tmpFile, bytes);

            #region File Type Switch

            switch (fileExt)
            {
                // Each extracted file is saved and reported separately, so the callback fires once
                // per file in the zip.
                case "ZIP":
                    // There should only ever be a single file in the zips that are returned.
                    ZipperFactory.GetZipper().ExtractEachFile(tmpFile, System.IO.Path.GetTempPath(), file =>
                    {
                        var imgId = Statics.TXConverter.SaveAsImage(file, patientId);
                        imageId(imgId);
                        DeleteFileAsync(file);
                    });
                    DeleteFileAsync(tmpFile);
                    break;
                default:
                    // The id is captured before the temp file is queued for deletion, and the
                    // callback runs after.
                    int? intImgId = Statics.TXConverter.SaveAsImage(tmpFile, patientId);
                    DeleteFileAsync(tmpFile);
                    imageId(intImgId);
                    break;
            }

            #endregion
        }

        #region File Handling
        /// <summary>
        /// Takes a file path and converts the content into a zip file, converted to a base64 string
        /// </summary>
        /// <param name="fileToZip"></param>
        internal static string ZipFileAsBase64(string fileToZip)
        {
            var zipFile = ZipperFactory.GetZipper().ZipUpFile(fileToZip, System.IO.Path.GetTempPath());
            var zipContents = Convert.ToBase64String(System.IO.File.ReadAllBytes(zipFile));
            DeleteFileAsync(zipFile);
            return zipContents;
        }

        internal static void DeleteFileAsync(string fileToDelete)
        {
            try
            {
                // Deletion runs in the background and may still be pending when this method
                // returns; failures inside the task are not observed.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    System.IO.File.Delete(fileToDelete);
                }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
            }
            catch
            {
                // Ignore and continue processing
            }
        }
        #endregion

        internal static string NonNilValue(this string data)
        {
            // Turns "NIL" in any case, with surrounding spaces, into an empty string; null and
            // other values pass through unchanged.
            if (!string.IsNullOrEmpty(data) && string.Compare(data.Trim(), "NIL", System.StringComparison.OrdinalIgnoreCase) == 0) return string.Empty;

            return data;
        }

        internal enum LabType
        {
            Pathology,
            Radiology
        }
    }
}
