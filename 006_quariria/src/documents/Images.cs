/*
 * Resolves an image row in dbo.u_image to a file path, raw bytes or a base64 string, according to
 * the row's [type] column. Each reader first fetches filename, type, the year of [updated] and
 * documentid for the id. Type 0 keeps its bytes in the row's [image] column. Type 1 names a file
 * directly. Type 2 lives under a folder read from dbo.u_aoption, split by year and then by id /
 * 1000. Type 3 is held by Storage under documentid. GetImage and GetImageAsBase64String build on
 * ImageToByteArray, and ImageFileMoveType2 combines GenerateFileName with ImageToFile to move type
 * 2 files.
 */
using quariria.helpers;
using quariria.viewmodels.image;
using lanvevel;
using System;
using System.Data.SqlClient;
using System.IO;

namespace quariria.documents
{
    public static class Images
    {
        /// <summary>
        /// Returns a path the caller can open. Types 0 and 3 get a new file written with the bytes,
        /// type 2 gets its computed folder path, and type 1 or any other type returns the stored
        /// filename unchanged.
        /// </summary>
        public static string ImageToFile(int? imageId)
        {
            var filename = "";
            byte type = 0;
            int year = 0;
            int? documentId = null;

            _ = DatabaseExtensions.with(@"
                select [filename], [type], year([updated]) as [year], [documentid] from dbo.u_image where [imageid] = @id
            ", "@id int", (r) =>
            {
                // Null filenames become empty and NUL characters are stripped, so the Path calls
                // below receive plain text.
                filename = (r.to<string>("filename") ?? "").Replace("\0", "");
                type = r.to<byte>("type");
                year = r.to<int>("year");
                documentId = r.to<int?>("documentid");
            }, imageId);

            if (type == 0)
            {
                byte[] ba = null;
                // The [image] blob is read in a second query only for type 0, so other types never
                // load it.
                _ = DatabaseExtensions.with(@"
                    select [image] from dbo.u_image where [imageid] = @id
                ", "@id int", (r) =>
                {
                    ba = (byte[])r["image"];
                }, imageId);

                // The stored name supplies only its extension: "scan.png" yields a random temp
                // name ending in .png.
                filename = quariria.helpers.VipTempFiles._vipTF.GetRandomFileName(Path.GetExtension(filename));
                using (var f = new FileStream(filename, FileMode.Create))
                {
                    f.Write(ba, 0, ba.Length);
                    f.Flush();
                }
            }
            else if (type == 2)
            {
                // GenerateFileName creates the year and id / 1000 folders when they are absent, so
                // the directory exists even when the file itself does not.
                filename = GenerateFileName(year, imageId ?? 0, filename);
            }
            else if (type == 3)
            {
                // The .Value call requires the row to carry a documentid; a null one throws
                // InvalidOperationException.
                var ba = Storage.LoadDocument(documentId.Value);
                // The name is the system temp folder, then "temp", then the current tick count,
                // then the stored extension.
                filename = Path.GetTempPath() + "temp" + DateTime.Now.Ticks.ToString() + Path.GetExtension(filename);
                using (var f = new FileStream(filename, FileMode.Create))
                {
                    f.Write(ba, 0, ba.Length);
                    f.Flush();
                }
            }

            return filename;
        }

        /// <summary>
        /// Returns null for a null, zero or negative id without querying. A single query reads
        /// every column, including the [image] blob. Types 1 to 3 replace that blob with bytes from
        /// a file or from Storage, while type 0 and unknown types return the blob as read. Any
        /// exception is logged with the id and becomes null.
        /// </summary>
        public static byte[] ImageToByteArray(int? imageId)
        {
            if ((imageId ?? 0) <= 0)
            {
                return null;
            }

            string filename = "";
            byte[] byteArray = null;
            byte type = 0;
            int year = 0;
            int? documentId = null;

            try
            {
                _ = DatabaseExtensions.with(@"
                    select [filename], [type], year([updated]) as [year], [documentid], [image] from dbo.u_image where [imageid] = @id
                ", "@id int", (r) =>
                {
                    filename = (r.to<string>("filename") ?? "").Replace("\0", "");
                    type = r.to<byte>("type");
                    year = r.to<int>("year");
                    documentId = r.to<int?>("documentid");
                    byteArray = r.to<byte[]>("image");
                },
                imageId);

                switch (type)
                {
                    case 1:
                        byteArray = Storage.FileToByteArray(filename);
                        break;
                    case 2:
                        // This builds the same layout as GenerateFileName but creates no folders.
                        // For id 12345 and "a.png", the path ends in <year>\12\12345.png.
                        var imageDatabaseFolder = @"c:" + Path.DirectorySeparatorChar + @"vipimages";
                        // The c:\vipimages default stays only when dbo.u_aoption yields no row.
                        _ = DatabaseExtensions.with("select [imagedatabasefolder] from dbo.u_aoption", "", (r) =>
                        {
                            imageDatabaseFolder = r.to<string>("imagedatabasefolder");
                        });
                        var fileName = imageDatabaseFolder
                                        + Path.DirectorySeparatorChar + year.ToString() + Path.DirectorySeparatorChar
                                        + (imageId.Value / 1000).ToString() + Path.DirectorySeparatorChar
                                        + imageId.Value.ToString() + Path.GetExtension(filename);
                        byteArray = Storage.FileToByteArray(fileName);
                        break;
                    case 3:
                        byteArray = Storage.LoadDocument(documentId.Value);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, so callers see only a null result.
                DbLoggerFactory.GetLogger()
                    .LogMessage("Error occured converting image to byte array (image ID:" + (imageId ?? 0) + ")\r\n" + ex.Message);
                byteArray = null;
            }

            return byteArray;
        }
        /// <summary>
        /// An empty string, never null, stands for a missing or unreadable image.
        /// </summary>
        public static string GetImageAsBase64String(int? imageId)
        {
            var b = Images.ImageToByteArray(imageId);
            return b != null ? Convert.ToBase64String(b) : string.Empty;
        }

        /// <summary>
        /// Returns an anonymous object, so callers reach its members only through dynamic access,
        /// reflection or serialization. The row is read here for the name and documentid, and read
        /// again inside GetImageAsBase64String for the content.
        /// </summary>
        public static object GetImage(int imageId)
        {
            var filename = "";
            int? documentId = null;

            DatabaseExtensions.with(@"
                select [filename], [type], [documentid] from dbo.u_image where [imageid] = @id
            ", "@id int", (r) =>
            {
                filename = (r.to<string>("filename") ?? "").Replace("\0", "");
                documentId = r.to<int?>("documentid");
            },
            imageId);
            
            return new
            {
                FileName = filename,
                Extension = Path.GetExtension(filename),
                DocumentId = documentId,
                ImageContent = Images.GetImageAsBase64String(imageId)
            };
        }

        /// <summary>
        /// Falls back to c:\vipimages when dbo.u_aoption returns no row.
        /// </summary>
        private static string GetImageDatabaseFolder()
        {
            var imageDatabaseFolder = @"c:" + Path.DirectorySeparatorChar + @"vipimages";
            _ = DatabaseExtensions.with("select [imagedatabasefolder] from dbo.u_aoption", "", (r) =>
            {
                imageDatabaseFolder = r.to<string>("imagedatabasefolder");
            });
            return imageDatabaseFolder;
        }

        /// <summary>
        /// The path layout is folder, year, imageId / 1000 (integer division), then imageId plus
        /// the stored name's extension. For example, id 2500 with "a.jpg" gives
        /// &lt;folder&gt;\&lt;year&gt;\2\2500.jpg.
        /// </summary>
        private static string GenerateFileName(int year, int imageId, string filename)
        {
            var fileName = GetImageFolder()
                            + Path.DirectorySeparatorChar
                            + imageId
                            + Path.GetExtension(filename);
            return fileName;

            // This local function captures year and imageId. Because it creates the folder as a
            // side effect, merely computing a path makes directories on disk.
            string GetImageFolder()
            {
                var imageFolder = GetImageDatabaseFolder()
                                + Path.DirectorySeparatorChar
                                + year
                                + Path.DirectorySeparatorChar
                                + imageId / 1000;

                if (!Directory.Exists(imageFolder))
                {
                    Directory.CreateDirectory(imageFolder);
                }

                return imageFolder;
            }
        }

        /// <summary>
        /// Moves an image file from the path built with an earlier year to the path ImageToFile now
        /// returns. For a type 2 row, that path uses the row's current [updated] year. The move
        /// happens only when the old file exists and the target is free, so a repeated call does
        /// nothing.
        /// </summary>
        public static void ImageFileMoveType2(int imageId, string filenameExist, int yearExist)
        {
            filenameExist = GenerateFileName(yearExist, imageId, filenameExist);
            var filenameWillBe = Images.ImageToFile(imageId);
            if (File.Exists(filenameExist) && !File.Exists(filenameWillBe))
            {
                File.Move(filenameExist, filenameWillBe);
            }
        }
    }
}
