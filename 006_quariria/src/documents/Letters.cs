/*
 * Loads, saves and converts letters held in dbo.u_letter, whose bytes live either in the row's
 * [bindata] column or in Storage under a [documentid]. GetLetterObject ties the parts together. It
 * reads the filename and extension from dd_Letter_Details and uses an attached image when there is
 * one. Otherwise it loads the letter bytes, detects their MIME type with the Windows
 * FindMimeFromData call, and either keeps the bytes or replaces them with TXConverter output. With
 * no bytes at all, it falls back to the RTFDATA text. SaveLetter and SaveRtf write letters back,
 * choosing between Storage and the row by IsELLERAInstance and the imagelocation option.
 */
using Hl7.Fhir.Support;
using quariria.helpers;
using quariria.viewinterfaces;
using quariria.viewmodels.dd_Letter;
using quariria.viewmodels.direct;
using lanvevel;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using System.Text;

namespace quariria.documents
{

    /// <summary>
    /// Immutable carrier for a letter's file name, extension and content; because the constructor
    /// is private, instances come only from Instance.
    /// </summary>
    internal class Letter
    {
        internal string FileName { get; }
        internal string Extension { get; }
        internal string Content { get; }

        internal static Letter Instance(string filename, string extension, string content)
            =>  new Letter(filename, extension, content);

        private Letter(string filename, string extension, string content)
        {
            FileName = filename;
            Extension = extension;
            Content = content;
        }
    }

    public static class Letters
    {
        /// <summary>
        /// Prefix that WrapRtf puts before bare RTF text; RTF_FOOT closes the outer group this
        /// string opens.
        /// </summary>
        public const string RTF_HEAD = @"{\rtf1\ansi\ansicpg1252\deff0\deftab720{\fonttbl{\f0\fswiss Courier New;}}{\colortbl\red0\green0\blue0;\red0\green128\blue0;\red0\green0\blue128;\red128\green0\blue0;\red0\green255\blue0;\red0\green0\blue255;\red255\green0\blue0;}";
        public const string RTF_FOOT = @"}";

        /// <summary>
        /// Windows urlmon MIME sniffing. The returned string is allocated with the COM task
        /// allocator, which is why GetMimeType releases it with FreeCoTaskMem.
        /// </summary>
        [DllImport(@"urlmon.dll", CharSet = CharSet.Auto)]
        static extern UInt32 FindMimeFromData(
            IntPtr pBC,
            [MarshalAs(UnmanagedType.LPStr)] String pwzUrl,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 3)]
    byte[] pBuffer,
            UInt32 cbSize,
            [MarshalAs(UnmanagedType.LPStr)]String pwzMimeProposed,
            UInt32 dwMimeFlags,
            out IntPtr ppwzMimeOut,
            UInt32 dwReserverd
        );

        /// <summary>
        /// Detects the MIME type of the data from its leading bytes.
        /// </summary>
        public static string GetMimeType(byte[] bindata)
        {
            // Only the first 256 bytes are examined. Shorter data leaves the rest of the buffer
            // zero, and the full 256 is still passed as the size.
            byte[] dataToCheck = new byte[256];
            using (MemoryStream ms = new MemoryStream(bindata))
            {
                ms.Read(dataToCheck, 0, ms.Length >= 256 ? 256 : (int)ms.Length);
            }
            // Any exception from the native call or the string handling produces
            // "unknown/unknown", which GetMimeTypeAsExtension maps to null.
            try
            {
                System.IntPtr mimeTypePtr;
                FindMimeFromData(IntPtr.Zero, null, dataToCheck, 256, null, 0, out mimeTypePtr, 0);

                string mime = Marshal.PtrToStringUni(mimeTypePtr);
                Marshal.FreeCoTaskMem(mimeTypePtr);

                if (mime.ToUpper().Contains("APPLICATION/X-ZIP-COMPRESSED"))
                {
                    var leadingBytes = UTF8Encoding.UTF8.GetString(dataToCheck);
                    if (!leadingBytes.StartsWith("", StringComparison.Ordinal))
                    {
                        mime = "APPLICATION/X-ZIP-ARCHIVE";
                    }
                }

                return mime;
            }
            catch
            {
                return "unknown/unknown";
            }
        }
        /// <summary>
        /// Maps the detected MIME type to an upper-case extension without a dot. ZIP-compressed
        /// data is taken as DOCX, and unlisted types give null; for example, IMAGE/PJPEG gives JPG.
        /// </summary>
        public static string GetMimeTypeAsExtension(byte[] bindata)
        { 
            switch ((GetMimeType(bindata) ?? "").ToUpper())
            {
                case "APPLICATION/MSWORD":
                    return "DOC";
                case "APPLICATION/X-ZIP-COMPRESSED":
                    return "DOCX";
                case "APPLICATION/X-ZIP-ARCHIVE":
                    return "ZIP";
                case "TEXT/HTML":
                    return "HTM";
                case "TEXT/RICHTEXT":
                    return "RTF";
                case "APPLICATION/PDF":
                    return "PDF";
                case "TEXT/PLAIN":
                    return "TXT";
                case "TEXT/XML":
                    return "XML";
                case "IMAGE/GIF":
                    return "GIF";
                case "IMAGE/JPEG":
                case "IMAGE/PJPEG":
                    return "JPG";
                case "IMAGE/PNG":
                case "IMAGE/X-PNG":
                    return "PNG";
                case "IMAGE/TIFF":
                    return "TIFF";
                case "IMAGE/BMP":
                case "IMAGE/X-XBITMAP":
                    return "BMP";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A documentid is looked up only when IsELLERAInstance is set. Otherwise, or when that
        /// documentid is null, the bytes come from [bindata], and a null [bindata] or a missing row
        /// gives null.
        /// </summary>
        public static byte[] LetterToByteArray(int? letterId)
        {               
            int? documentId = null;
            byte[] byteArray = null;

            if (DatabaseConnector.IsELLERAInstance)
            {
                _ = DatabaseExtensions.with(@"
                    select [documentid] from dbo.u_letter where [letterid] = @id
                ", "@id int", (r) =>
                {
                    documentId = r.to<int?>("documentid");
                }, 
                letterId);
            }

            if (documentId == null)
            {
                // Checking the ordinal for DBNull first avoids casting DBNull to byte[].
                DatabaseExtensions.Select("select [bindata] from dbo.u_letter where [letterid] = @id", (r) =>
                {
                    var i = r.GetOrdinal("bindata");
                    if (!r.IsDBNull(i))
                    {
                        byteArray = (byte[])r[i];
                    }
                },
                false,
                DatabaseExtensions.NewParameter("@id", System.Data.SqlDbType.Int, letterId));
            } 
            else
            {
                byteArray = Storage.LoadDocument(documentId.Value);
            }

            return byteArray;
        }

        /// <summary>
        /// True only when dbo.u_aoption's imagelocation is 3; when there is no row, the value stays
        /// 0 and the result is false.
        /// </summary>
        public static bool SaveLettersInBPInstance()
        {
            var imageLocation = 0;

            DatabaseExtensions.with("select [imagelocation] from dbo.u_aoption", "", (r) =>
            {
                imageLocation = r.to<int>("imagelocation");
            });

            return imageLocation == 3;
        }

        /// <summary>
        /// Clearing BINDATA while setting RTFDATA makes LetterToByteArray return null for a letter
        /// without a documentid, so GetLetterObject then falls back to this RTF text.
        /// </summary>
        public static void SaveRtf(int letterId, string rtfText)
        {
            DatabaseExtensions.with(@"UPDATE dbo.u_letter
	            SET BINDATA = NULL,
		        RTFDATA = @Rtfdata
	            WHERE LETTERID = @LetterId",
                "@Rtfdata varchar(max),@LetterId int",
                rtfText,
                letterId);
        }

        /// <summary>
        /// Bytes go to Storage only when IsELLERAInstance is set and imagelocation is 3. The first
        /// save creates and links a document, and later saves update the linked one. Otherwise the
        /// bytes go into [bindata] and any documentid link is cleared.
        /// </summary>
        public static void SaveLetter(int? letterId, byte[] byteArray, string docType)
        {
            if (DatabaseConnector.IsELLERAInstance && Letters.SaveLettersInBPInstance())
            {
                // Dots are removed only on the Storage path, so ".docx" becomes "docx".
                docType = docType.Replace(".", "");

                int? documentId = null;

                _ = DatabaseExtensions.with(@"
                    select [documentid] from dbo.u_letter where [letterid] = @id
                ", "@id int", (r) =>
                {
                    documentId = r.to<int?>("documentid");
                },
                letterId);

                if (documentId == null)
                {
                    documentId = Storage.SaveDocument(byteArray, docType);
                    // The new documentid is written and [bindata] cleared in one update, so the
                    // row then points only at Storage.
                    _ = DatabaseExtensions.with(@"
                        update dbo.u_letter
                        set [documentid] = @documentid, [bindata] = null, [modifier] = @username, [updated] = getdate()
                        where [letterid] = @id
                    ", "@documentid int, @username varchar(max), @id int", documentId, DatabaseConnector.UserName, letterId);
                }
                else
                {
                    // Only the stored document changes here; the row's modifier and updated
                    // columns are left as they were.
                    Storage.UpdateDocument(documentId.Value, byteArray, docType);
                }
            }
            else
            {
                var connectionString = DatabaseConnector.ConnectionString();
                using (var connection = new SqlConnection(connectionString))
                {
                    using (var command = new SqlCommand(@"
                            update dbo.u_letter
                            set [documentid] = null, [bindata] = @bindata, [modifier] = @username, [updated] = getdate()
                            where [letterid] = @id
                        ", connection))
                    {
                        connection.Open();

                        // CommandTimeout is in seconds, so this write may run for up to two
                        // minutes.
                        command.CommandTimeout = 120;

                        // The parameter size is the array's length, so byteArray must not be null
                        // here or .Length throws.
                        command.Parameters.Add("@bindata", System.Data.SqlDbType.VarBinary, byteArray.Length).Value = byteArray;
                        command.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = letterId;
                        command.Parameters.Add("@username", System.Data.SqlDbType.VarChar).Value = DatabaseConnector.UserName;

                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Target format for letter bytes that are not recognised as DOC, DOCX or HTM. Its name
        /// also serves as the extension through ToString, so PDF gives "PDF".
        /// </summary>
        internal enum ConvertTxFilesTo : int { PDF, RTF }

        public static string GetLetterContentAsBase64(int letterId)
        {
            // GetLetterObject holds RTF content as text, so it is encoded here to match the others.
            var letter = GetLetterObject(letterId, ConvertTxFilesTo.PDF);
            var content = letter.Content ?? "";
            return string.Compare(letter.Extension, "RTF", StringComparison.OrdinalIgnoreCase) == 0 ?
                Convert.ToBase64String(Encoding.UTF8.GetBytes(content)) : content;
        }

        /// <summary>
        /// Returns empty without querying for a non-positive id; otherwise the stored procedure's
        /// RTFDATA goes through WrapRtf.
        /// </summary>
        public static string GetRTFData(int letterId)
        {
            var rtfData = string.Empty;

            if (letterId <= 0) return rtfData;

            DatabaseExtensions.with("exec dbo.LetterRTFDataSelect @id", "@id int", (dr) =>
            {
                rtfData = dr.to<string>("RTFDATA");
            }, letterId);

            return WrapRtf(rtfData);
        }

        /// <summary>
        /// A letter's stored RTF text as a whole RTF document: bare text gets the RTF head and
        /// foot, and a document without its closing brace gets one.
        /// </summary>
        internal static string WrapRtf(string rtfData)
        {
            // Null and empty input come back as empty. "Hello" becomes RTF_HEAD + "Hello" + "}".
            // Text that starts with {\rtf1 but lacks a final "}" gets "  }" appended.
            if (!string.IsNullOrEmpty(rtfData))
            {
                if (!rtfData.StartsWith(@"{\rtf1"))
                {
                    rtfData = RTF_HEAD + rtfData + RTF_FOOT;
                }

                if (!rtfData.EndsWith(RTF_FOOT))
                {
                    rtfData += "  }";
                }
            }

            return rtfData ?? string.Empty;
        }

        /// <summary>
        /// Returns an empty Letter for a non-positive id. An image id on the detail row takes
        /// precedence over the letter's own bytes, and the image content is then base64.
        /// </summary>
        internal static Letter GetLetterObject(int letterId, ConvertTxFilesTo txfileFormat)
        {
            if (letterId <= 0) return Letter.Instance(string.Empty, string.Empty, string.Empty);

            var filename = "";
            var extension = string.Empty;
            int? imageId = null;

            var content = string.Empty;
            
            DatabaseExtensions.with(@"
                select [filename]
                ,CASE [SendType] when ''Letter'' THEN ''RTF''
	               ELSE	ISNULL([image_ext],'''') END AS [Extension]
                ,[fk_image_imageid] 
                from [dbo].[dd_Letter_Details] where [letterid] = @id;
            ", "@id int", (r) =>
            {
                filename = (r.to<string>("filename") ?? "");
                extension = r.to<string>("Extension");
                imageId = r.to<int?>("fk_image_imageid");
            }, letterId);

            if (imageId.GetValueOrDefault() > 0)
            {
                content = Images.GetImageAsBase64String(imageId);
            }
            else
            {
                var letterBytes = LetterToByteArray(letterId);

                if (letterBytes?.Length > 0)
                {
                    // DOC, DOCX and HTM bytes pass through unchanged. Anything else is replaced by
                    // TXConverter's output for the letter id in the requested format, and the
                    // extension becomes that format's name.
                    switch ((GetMimeType(letterBytes) ?? "").ToUpper())
                    {
                        case "APPLICATION/MSWORD":
                            extension = "DOC";
                            break;
                        case "APPLICATION/X-ZIP-COMPRESSED":
                            extension = "DOCX";
                            break;
                        case "TEXT/HTML":
                            extension = "HTM";
                            break;
                        default:

                            extension = txfileFormat.ToString();
                            
                            letterBytes = txfileFormat == ConvertTxFilesTo.RTF ?
                                Statics.TXConverter.GetAsRtf(letterId) :
                                Statics.TXConverter.GetAsPdf(letterId);

                            break;
                    }

                    // RTF content is kept as text decoded from UTF-8; every other extension, such
                    // as PDF bytes from TXConverter, is base64.
                    content = string.Compare(extension, "RTF", StringComparison.OrdinalIgnoreCase) == 0 ?
                        Encoding.UTF8.GetString(letterBytes) : Convert.ToBase64String(letterBytes);
                }
                else
                {
                    // A letter with no bytes at all falls back to its RTFDATA text and is labelled
                    // RTF whatever format was requested.
                    extension = "RTF";
                    content = GetRTFData(letterId) ?? string.Empty;
                }
            }

            return Letter.Instance(filename, extension, content);
        }
    }
}
