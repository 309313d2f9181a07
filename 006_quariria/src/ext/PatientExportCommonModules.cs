/*
 * Builds the XML sections of a patient export from data stores and, for correspondence and
 * investigations, fills each rendered record with its document content. Each class hands
 * ModuleBaseExport a data store made from a section name and a record element name. The three
 * overriding Render methods call base.Render first and then walk the returned XML. The
 * correspondence modules fetch each letter, retrying as PDF on one specific error, drop records
 * whose content is empty and zip any non-RTF content into base64. Investigations replace the
 * report body with the linked image's content.
 */
using quariria.documents;
using quariria.helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace quariria.ext
{
    class Actions : ModuleBaseExport
    {
        /// <summary>
        /// The module name gains a "-confidential" suffix when excludeConfidential is true, giving
        /// "Actions-confidential". No logger is passed.
        /// </summary>
        internal Actions(bool excludeConfidential) : base(new PatientExportDataStoreFactory("Actions", "Action").GetDataStoreObject(), "Actions"+(excludeConfidential ? "-confidential" : ""), null)
        {
        }
    }
    class CorrespondenceIn : ModuleBaseExport
    {
        internal CorrespondenceIn(bool excludeConfidential, ILogger logger) : base(new PatientExportDataStoreFactory("CorrespondenceIn", "Document").GetDataStoreObject(), "CorrespondenceIn" + (excludeConfidential ? "-confidential" : ""), logger)
        {
        }

        public override XElement Render()
        {
            var ret = base.Render();

            // ToList takes a snapshot of the Document elements, so removing elements inside the
            // loop does not change the sequence being walked.
            var elements = ret.Descendants("Document").ToList();
            foreach (var letterElement in elements)
            {
                Letter letter = null;
                try
                {
                    // The letter is first requested as RTF. Only an exception whose message
                    // contains "(01-240F)" leads to a second request as PDF. Any other exception,
                    // or a failure of the retry, goes to the outer catch.
                    try
                    {
                        letter = Letters.GetLetterObject(System.Convert.ToInt32(letterElement.Element("DOCUMENTID").Value), Letters.ConvertTxFilesTo.RTF);
                    }
                    catch (Exception ex) when (ex.Message.Contains("(01-240F)"))
                    {
                        letter = Letters.GetLetterObject(System.Convert.ToInt32(letterElement.Element("DOCUMENTID").Value), Letters.ConvertTxFilesTo.PDF);
                    }
                }
                catch (Exception ex)
                {
                    // The log entry lists the date, the patient name when INTERNALID is non-empty,
                    // the document id and the error. The exception is then rethrown, so a single
                    // failed letter ends the whole Render.
                    LogIt("Failed to convert content for this incoming correspondence, Date: " + letterElement.Element("CORRESPONDENCEDATE").ValueOrEmptyString()
                        + (!string.IsNullOrEmpty(letterElement.Element("INTERNALID").ValueOrEmptyString()) ? ",Patient: " + PatientExportHelper.GetPatientName(int.Parse(letterElement.Element("INTERNALID").ValueOrEmptyString())) : "")
                        + ",DocID: " + letterElement.Element("DOCUMENTID").Value + ",Error: " + ex.Message);
                    throw;
                }
                
                // The extension is uppercased with its dots removed, so ".rtf" becomes "RTF". It
                // is null when the letter or its Extension is null.
                var contentType = letter?.Extension?.Replace(".", "").ToUpper().Trim();
                var content = letter?.Content ?? "";
                if(!string.IsNullOrEmpty(contentType) && contentType == "RTF" && !string.IsNullOrEmpty(content))
                {
                    // RTF content is handled as text and turned into base64 here. Non-RTF content
                    // is expected to be base64 already, since the zip step below decodes it.
                    content = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(content)); // convert to a byte array first.
                }
                // A record with no content is logged and removed from the output instead of
                // failing the export.
                if(content.Length < 1)
                {
                    LogIt("Content was empty for this incoming correspondence and ignored, Date: " + letterElement.Element("CORRESPONDENCEDATE").ValueOrEmptyString() 
                        + (!string.IsNullOrEmpty(letterElement.Element("INTERNALID").ValueOrEmptyString()) ? ",Patient: " + PatientExportHelper.GetPatientName(int.Parse(letterElement.Element("INTERNALID").ValueOrEmptyString())) : "")
                        + ",DocID: " + letterElement.Element("DOCUMENTID").Value);
                    letterElement.Remove();
                    continue;
                }
                else
                {
                    // Non-RTF content is decoded and written to a temporary file that carries the
                    // letter's extension, then zipped to base64. GetTempFileName creates a file,
                    // and ChangeExtension only produces a new name, so the original temp file is
                    // deleted separately.
                    if (string.Compare(contentType, "RTF", System.StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // The contents of the letter are not RTF - as RTF is the only accepted format, we need to convert the file to a zip and store that as the content
                        var tempName = System.IO.Path.GetTempFileName();
                        var fn = System.IO.Path.ChangeExtension(tempName, contentType);
                        System.IO.File.Delete(tempName);
                        System.IO.File.WriteAllBytes(fn, Convert.FromBase64String(content));
                        content = PatientExportHelper.ZipFileAsBase64(fn);
                        PatientExportHelper.DeleteFileAsync(fn);
                    }
                    // Each letter gets one DocumentPage, always page 1. DocType keeps the original
                    // extension even when Content holds a zip.
                    var element = new XElement("DocumentPage",
                            new XElement("PageNo", 1),
                            new XElement("DocType", contentType),
                            new XElement("FileName", letter?.FileName ?? ""),
                            new XElement("Content", content)
                        );
                    letterElement.Add(element);
                }
            }

            return ret;
        }
    }
    class CorrespondenceOut : ModuleBaseExport
    {
        internal CorrespondenceOut(bool excludeConfidential, ILogger logger) : base(new PatientExportDataStoreFactory("CorrespondenceOut", "Correspondence").GetDataStoreObject(), "CorrespondenceOut" + (excludeConfidential ? "-confidential" : ""), logger)
        {
        }

        public override XElement Render()
        {
            var ret = base.Render();

            // Outgoing records are matched to letters by RECORDID, not by DOCUMENTID.
            var elements = ret.Descendants("Correspondence").ToList();
            foreach (var letterElement in elements)
            {
                Letter letter = null;
                try
                {
                    try
                    {
                        letter = Letters.GetLetterObject(System.Convert.ToInt32(letterElement.Element("RECORDID").Value), Letters.ConvertTxFilesTo.RTF);
                    }
                    catch (Exception ex) when (ex.Message.Contains("(01-240F)"))
                    {
                        letter = Letters.GetLetterObject(System.Convert.ToInt32(letterElement.Element("RECORDID").Value), Letters.ConvertTxFilesTo.PDF);
                    }
                }
                catch (Exception ex)
                {
                    LogIt("Failed to convert content for this outgoing correspondence, Date: " + letterElement.Element("CORRESPONDENCEDATE").ValueOrEmptyString()
                        + (!string.IsNullOrEmpty(letterElement.Element("INTERNALID").ValueOrEmptyString()) ? ",Patient: " + PatientExportHelper.GetPatientName(int.Parse(letterElement.Element("INTERNALID").ValueOrEmptyString())) : "")
                        + ",DocID: " + letterElement.Element("RECORDID").Value + ",Error: " + ex.Message);
                    throw;
                }
                // contentType stays null for RTF, so CONTENTTYPE falls back to the extension.
                // After zipping it becomes "ZIP".
                string contentType = null; // Set mime type to Zip if content is zipped
                var content = letter?.Content ?? "";
                if (content.Length < 1)
                {
                    LogIt("Content was empty for this outgoing correspondence and ignored, Date: " + letterElement.Element("CORRESPONDENCEDATE").ValueOrEmptyString()
                        + (!string.IsNullOrEmpty(letterElement.Element("INTERNALID").ValueOrEmptyString()) ? ",Patient: " + PatientExportHelper.GetPatientName(int.Parse(letterElement.Element("INTERNALID").ValueOrEmptyString())) : "")
                        + ",DocID: " + letterElement.Element("RECORDID").Value);
                    letterElement.Remove();
                    continue;
                }
                else
                {
                    // The extension becomes an empty string when the letter or its Extension is
                    // null. Unlike the incoming module, RTF content is added exactly as returned,
                    // without base64 encoding.
                    string extension = (letter?.Extension?.Replace(".", "").ToUpper() ?? "").Trim();
                    if (string.Compare(extension, "RTF", System.StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        var tempName = System.IO.Path.GetTempFileName();
                        var fn = System.IO.Path.ChangeExtension(tempName, extension);
                        System.IO.File.Delete(tempName);
                        System.IO.File.WriteAllBytes(fn, Convert.FromBase64String(content));
                        content = PatientExportHelper.ZipFileAsBase64(fn);
                        PatientExportHelper.DeleteFileAsync(fn);

                        contentType = "ZIP";
                    }

                    // Three elements are added to the record. A ".pdf" letter, for example, gets
                    // DOCTYPE "PDF", zipped base64 CONTENT and CONTENTTYPE "ZIP".
                    letterElement.Add(new XElement("DOCTYPE", extension));
                    letterElement.Add(new XElement("CONTENT", content));
                    letterElement.Add(new XElement("CONTENTTYPE", contentType ?? extension));
                }
            }
            return ret;
        }
    }
    class Investigations : ModuleBaseExport
    {
        /// <summary>
        /// This module has no confidential variant and passes no logger.
        /// </summary>
        internal Investigations() : base(new PatientExportDataStoreFactory("Investigations", "Investigation").GetDataStoreObject(), "Investigations", null)
        {
        }

        public override XElement Render()
        {
            var ret = base.Render();
            // Replace the ImageContent with the converted string
            var withImageId = ret.Descendants("Investigation").Where(i => !string.IsNullOrEmpty(i.Element("IMAGEID").ValueOrEmptyString()));
            foreach (var results in withImageId)
            {
                // The image is typed as dynamic, so ImageContent and Extension are resolved at
                // runtime.
                dynamic image = Images.GetImage(System.Convert.ToInt32(results.Element("IMAGEID").ValueOrEmptyString()));
                if ((image?.ImageContent ?? "").Length > 0)
                {
                    var reportbody = results.Element("REPORTBODY");
                    // When the extension contains "RTF", the base64 image content is decoded to
                    // UTF-8 text. Any other extension keeps the base64 string. An image with no
                    // content leaves REPORTBODY unchanged.
                    reportbody.Value = image.Extension.ToUpper().Contains("RTF")
                        ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(image.ImageContent))
                        : image.ImageContent;
                }

            }
            return ret;
        }
    }
}
