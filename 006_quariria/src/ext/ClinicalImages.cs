/*
 * Adds each clinical image's stored content to the base export's XML as a DocumentPage child. For
 * every Image element, the record is looked up by its DOCUMENTID. Non-RTF content is decoded from
 * base64, written to a temporary file named by its type, and replaced by that file zipped as
 * base64. Empty content is logged with the note date and patient.
 */
using quariria.documents;
using System;
using System.IO;
using System.Xml.Linq;
using quariria.helpers;

namespace quariria.ext
{
    class ClinicalImages : ModuleBaseExport
    {
        /// <summary>
        /// When excludeConfidential is true, the export name gets the suffix "-confidential".
        /// </summary>
        internal ClinicalImages(bool excludeConfidential, ILogger logger) : base(new PatientExportDataStoreFactory("ClinicalImages", "Image").GetDataStoreObject(), "ClinicalImages" + (excludeConfidential ? "-confidential" : ""), logger) { }

        public override XElement Render()
        {
            XElement data = base.Render();

            foreach (XElement image in data.Descendants("Image"))
            {
                var img = Images.GetImage(Convert.ToInt32( image.Element("DOCUMENTID").Value));
                
                // A null image or extension yields "", so ".jpg " becomes "JPG".
                var filename = (((dynamic)img)?.Extension ?? "").Replace(".", "").ToUpper().Trim();
                var DataContent = ((dynamic)img)?.ImageContent ?? "";
                // RTF content is stored as is, without zipping.
                if (string.Compare(filename, "RTF", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // The new extension is the normalized type with its dot removed, so
                    // "image.JPG" gives ".JPG". The empty file GetTempFileName created is
                    // deleted once its name has been taken.
                    var tempBase = System.IO.Path.GetTempFileName();
                    var tempFilename = System.IO.Path.ChangeExtension(tempBase, filename);
                    File.Delete(tempBase);
                    // An invalid base64 string throws here and stops the whole render.
                    File.WriteAllBytes(tempFilename, Convert.FromBase64String(DataContent));
                    DataContent = PatientExportHelper.ZipFileAsBase64(tempFilename);
                    // Deletion is started without being awaited.
                    PatientExportHelper.DeleteFileAsync(tempFilename);
                }
                var element = new XElement("DocumentPage", new XElement("PageNo", 1), new XElement("DocType", filename), new XElement("FileName", ((dynamic)img)?.FileName ?? ""), new XElement("Content", DataContent));
                image.Add(element);
                // The page has already been added, so an empty Content element is still exported.
                if (DataContent.Length < 1)
                {
                    LogIt("Content was empty for this clinical image, Notedate: " + image.Element("CORRESPONDENCEDATE").ValueOrEmptyString() + (!string.IsNullOrEmpty(image.Element("INTERNALID").ValueOrEmptyString()) ? ",Patient: " + PatientExportHelper.GetPatientName(Int32.Parse(image.Element("INTERNALID").ValueOrEmptyString())) : "") + ",ImageID: " + image.Element("DOCUMENTID").Value);
                }
            }
            return data;
        }
    }
}
