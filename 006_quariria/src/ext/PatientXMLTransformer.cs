/*
 * Turns a patient export XML document into an HTML file plus a folder of attachment files. ToHtml
 * compiles patientexport.xsl, writes the transformed output as a file named after the patient,
 * then calls ExtractAttachments to write embedded content into a subfolder with that same name.
 * GetAttachmentFolderName derives the name from the first Patient element. GetFileExtension tells
 * RTF text from base64 content and picks extensions for the written files.
 */
using quariria.documents;
using quariria.helpers;
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace quariria.ext
{
    
    public static class PatientXMLTransformer
    {        
        /// <summary>
        /// Transforms Patient XML into HTML for local viewing.
        /// </summary>
        /// <param name="xDoc">The input xml document.</param>
        /// <param name="outputLocation">The output location used to create the HTML file.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="System.ArgumentNullException">Parameters cannot be null!\r\nxDoc and outputLocation must be specified.</exception>
        public static string ToHtml(XContainer xDoc, string outputLocation)
        {
            #region Validation
            // An empty output location is rejected just like a null one.
            if (string.IsNullOrEmpty(outputLocation) || xDoc == null)
            {
                throw new ArgumentNullException("outputLocation","Parameters cannot be null!\r\nxDoc and outputLocation must be specified.");
            }
            #endregion
            
            var xslTrans = new XslCompiledTransform();
            
            // The stylesheet path is relative, so it resolves against the process's current
            // working directory, and it is read and compiled again on every call.
            using (var xmlReader = System.Xml.XmlReader.Create(new StringReader(File.ReadAllText("patientexport.xsl"))))
            {
                xslTrans.Load(xmlReader);
            }

            using (var xHtmlWriter = new StringWriter())
            {
                xslTrans.Transform(xDoc.CreateReader(), null, xHtmlWriter);
                var content = xHtmlWriter.ToString();

                // For a patient Smith, Anna with internal id 42 this gives "Smith, Anna
                // (42).html"; with no Patient element the file is named just ".html".
                var outputFilePath = Path.Combine(outputLocation, $"{GetAttachmentFolderName(xDoc)}.html");
                File.WriteAllText(outputFilePath, content);

                // Attachments go into a folder named like the HTML file without its extension,
                // written after the HTML.
                ExtractAttachments(xDoc, outputLocation);

                return outputFilePath;
            }
        }
        /// <summary>
        /// Extracts the attachments for patient record (contained with in the XML).
        /// </summary>
        /// <param name="xDoc">The x document.</param>
        /// <param name="saveLocation">The save location.</param>
        private static void ExtractAttachments(XContainer xDoc, string saveLocation)
        {
            // Save location created by PatientExportDocument, might change in the future

            saveLocation = Path.Combine(saveLocation, GetAttachmentFolderName(xDoc));

            // Visit Notes
            int loopCount = 1;
            // The counter advances for every Visit, even one without VISITNOTES, so numbers follow
            // visit order: if only visits 1 and 3 have notes, the files are Visit 1.rtf and Visit
            // 3.rtf.
            foreach (var visitNotes in xDoc.Descendants("Visit"))
            {
                var valEl = visitNotes?.Element("VISITNOTES");
                if (valEl != null)
                {
                    // The flag passed to ValueToDisc is false here, and in the other sections it
                    // is false exactly when the content is RTF.
                    valEl.ValueToDisc(saveLocation, $"Visit {loopCount}.rtf", false);
                }

                loopCount++;
            }


            // Document Scans
            loopCount = 1;
            foreach (var docScan in xDoc.Descendants("Image"))
            {
                var pageCount = 1;
                // Page numbers restart for each Image while the document number keeps counting,
                // giving names like "Document 2 Page 3.<ext>"; empty pages write nothing but still
                // use a page number.
                foreach (var content in docScan.Descendants("DocumentPage"))
                {
                    var value = content.Element("Content").ValueOrEmptyString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        var fileExt = GetFileExtension(value);

                        // When GetFileExtension finds no known type, the page's DocType value is
                        // used as the extension.
                        content.Element("Content").ValueToDisc(saveLocation, $"Document {loopCount} Page {pageCount}.{fileExt ?? content.Element("DocType").Value}", true);
                    }

                    pageCount++;
                }

                loopCount++;
            }

            // Correspondence In
            loopCount = 1;
            // Document elements use the same per-page numbering as Image, except that the fallback
            // DocType is trimmed first.
            foreach (var corresIn in xDoc.Descendants("Document"))
            {
                var pageCount = 1;
                foreach (var content in corresIn.Descendants("DocumentPage"))
                {
                    var value = content.Element("Content").ValueOrEmptyString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        var fileExt = GetFileExtension(value);
                        var filename = $"CorrespondenceIn {loopCount} Page {pageCount}.{fileExt ?? content.Element("DocType").Value.Trim()}";

                        content?.Element("Content")?.ValueToDisc(saveLocation, filename, true);
                    }

                    pageCount++;
                }

                loopCount++;
            }


            // Correspondence
            loopCount = 1;
            foreach (var correspondence in xDoc.Descendants("Correspondence"))
            {
                var docType = correspondence.Element("DOCTYPE").Value.Trim();
                // A CONTENTTYPE element wins when present; otherwise a DOCTYPE of rtf in any case
                // gives RTF and anything else gives ZIP.
                var fileExt = correspondence.Element("CONTENTTYPE")?.Value ?? (string.Compare(docType, "rtf", StringComparison.OrdinalIgnoreCase) == 0 ? "RTF" : "ZIP");

                var fileName = $"CorrespondenceOut {loopCount}.{fileExt}";

                correspondence?.Element("CONTENT")?.ValueToDisc(saveLocation, fileName, string.Compare(docType, "rtf", StringComparison.OrdinalIgnoreCase) != 0);

                loopCount++;
            }

            loopCount = 1;
            // An Investigation with an empty REPORTBODY writes nothing but still advances the
            // report number; content of no recognised type is named as PDF.
            foreach (var investigation in xDoc.Descendants("Investigation"))
            {
                var result = investigation.Element("REPORTBODY").ValueOrEmptyString();
                if (result.Length > 0)
                {
                    var fileExt = GetFileExtension(result);
                    var fileName = $"Report {loopCount}.{fileExt ?? "PDF"}";

                    // When no extension was detected, comparing null with "rtf" is non-zero, so
                    // the flag is true.
                    investigation?.Element("REPORTBODY")?.ValueToDisc(saveLocation, fileName, string.Compare(fileExt, "rtf", StringComparison.OrdinalIgnoreCase) != 0);
                }
                loopCount++;
            }

        }

        private static string GetFileExtension(string base64String)
        {
            // Content whose upper-cased start is {\RTF1\ is taken as raw RTF text; anything else
            // is decoded as base64, which throws FormatException if the text is not valid base64.
            return string.IsNullOrEmpty(base64String) ? null : base64String.ToUpper().StartsWith(@"{\RTF1\", StringComparison.Ordinal) ? "RTF" : Letters.GetMimeTypeAsExtension(Convert.FromBase64String(base64String));
        }

        private static string GetAttachmentFolderName(XContainer xDoc)
        {
            var saveName = string.Empty;
            foreach (var patient in xDoc.Descendants("Patient"))
            {
                // Only the first Patient element counts, since the loop breaks at once; missing
                // SURNAME, FIRSTNAME or INTERNALID parts become empty strings.
                saveName = $"{(patient.Element("SURNAME")?.Value ?? "").Trim()}, {(patient.Element("FIRSTNAME")?.Value ?? "").Trim()} ({(patient.Element("INTERNALID")?.Value ?? "").Trim()})";
                // Characters invalid in file names, such as a slash inside a surname, become
                // underscores so the result can serve as both file and folder name.
                foreach (var c in Path.GetInvalidFileNameChars()) saveName = saveName.Replace(c, '_');
                break;
            }
            return saveName;
        }
    }
}
