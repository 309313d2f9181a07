/*
 * Validates CDA XML against cda.xsd, voc.xsd, POCD_MT000040.xsd and the datatype and narrative
 * schemas, taken from a folder found by a chain of fallbacks. ValidateForFox loads a file and
 * joins the messages from validate into one string with no separator, while validate returns them
 * as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.IO;
using System.Text;

namespace GP2GP
{
    public class Validator
    {
        public string ValidateForFox(string fileName, string schemaLocation)
        {
            StringBuilder buff = new StringBuilder();
            XDocument xdoc;
            // DTDs are ignored and no external resolver is used while the file is loaded.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                xdoc = XDocument.Load(reader);
            }
            List<String> errs = validate(xdoc, schemaLocation);
            foreach (String err in errs)
            {
                buff.Append(err);
            }
            return buff.ToString();
        }

        public List<String> validate(XDocument xdoc, String folder)
        {
            List<string> validationErrors = new List<string>();
            // The search order is the given folder, its Schema subfolder, the working directory's
            // Schema subfolder, then the working directory itself; for example, a folder without
            // cda.xsd becomes folder\Schema, and if that also lacks it the working directory is
            // tried next.
            if (!String.IsNullOrEmpty(folder) && !File.Exists(folder + "/cda.xsd")) {
                folder += "\\Schema";
            }
            if (String.IsNullOrEmpty(folder) || !File.Exists(folder + "/cda.xsd")) {
                folder = Directory.GetCurrentDirectory() + "\\Schema";
                if (!File.Exists(folder + "/cda.xsd")) {
                    folder = Directory.GetCurrentDirectory();
                }
            }
            if (!File.Exists(folder + "/cda.xsd"))
            {
                // Only cda.xsd is looked for; if it is not found this single message is returned
                // and no validation runs.
                validationErrors.Add("ERROR: Cannot Locate CDA Schema Files in " + folder);
            }
            else {
                XmlSchemaSet schemas = new XmlSchemaSet();
                schemas.Add(null,folder + "/cda.xsd");
                schemas.Add(null, folder + "/voc.xsd");
                schemas.Add(null, folder + "/POCD_MT000040.xsd");
                schemas.Add(null, folder + "/datatypes.xsd");
                schemas.Add(null, folder + "/datatypes-base.xsd");
                schemas.Add(null, folder + "/NarrativeBlock.xsd");

                // The handler collects warnings and errors alike, so validation carries on past
                // the first problem instead of throwing.
                xdoc.Validate(schemas, (s, args) =>
                 {
                     validationErrors.Add(args.Exception.Message);
                 });
                
            }
            return validationErrors;
        }
    }
}
