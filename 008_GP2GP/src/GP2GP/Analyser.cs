using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GP2GP
{
    /// <summary>
    /// Analyses the coded values of a document against a reference options file
    /// </summary>
    public class Analyser : Base
    {
        private XElement _reference;
        private XElement _doc;
            
        /// <summary>
        /// Set the code options
        /// </summary>
        /// <param name="fileName">Option code filename (including path)</param>
        public void setReferenceFile(string fileName)
        {
            _reference = XElement.Load(fileName);
        }



        private List<string> _warnings = new List<string>();
        private Dictionary<string, string> _specificTags = new Dictionary<string, string>();

        public Analyser()
        {
            // Maps a code system OID to the element name whose codes are checked; only these two
            // are checked.
            _specificTags.Add("2.16.840.1.113883.5.2", "maritalStatusCode");
            _specificTags.Add("2.16.840.1.113883.5.1","administrativeGenderCode");
        }

        /// <summary>
        /// Set the document to analyse
        /// </summary>
        /// <param name="fileName">File name (with path) of the document</param>
        public void setDocument(string fileName)
        {
            _doc = XElement.Load(fileName);
        }

        /// <summary>
        /// Any warnings produced during validation
        /// </summary>
        public List<string> warnings
        {
            get
            {
                return _warnings;
            }
        }

        /// <summary>
        /// Validation
        /// </summary>
        public void validate()
        {
            _warnings.Clear();

            string tagName;

            foreach (string oid in _specificTags.Keys)
            {
                tagName = _specificTags[oid];
                getWarningsForCode(tagName, oid);
            }
        }

        /// <summary>
        /// Initial setup. Nothing here.
        /// </summary>
        private void setUp()
        {
            
        }

        /// <summary>
        /// Adds warnings for the tags of the document whose code system or code do not match the reference options
        /// </summary>
        /// <param name="tagName">Name of the tag to check</param>
        /// <param name="oid">Expected code system oid</param>
        private void getWarningsForCode( string tagName, string oid)
        {
            //Get the declared code value unit
            IEnumerable<XElement> codeListOption = _reference.Elements("template").Where(r => r.Attribute("template").Value == oid);
            // A code system listed twice in the reference file is an error rather than picking
            // one.
            if (codeListOption.Count() > 1)
                throw new Exception("The OID " + oid + " has more than one definition in the options file");

            // A code system missing from the reference file is skipped without any warning.
            if (codeListOption.Count() != 1)
                return;
            
            XElement defaultCode = codeListOption.First();
            
            //What is the oid used?
            foreach (XElement maritalStatusElement in _doc.Descendants(ns+tagName))
            {
                // An element missing codeSystem or code throws here, since Attribute returns null.
                string oidFound = maritalStatusElement.Attribute("codeSystem").Value;
                if (oidFound != oid)
                {
                    // The code system mismatch is reported, but the code is still checked against
                    // this OID's options.
                    _warnings.Add("tag:" + tagName + " should have oid: " + oid);
                }

                string codeFound = maritalStatusElement.Attribute("code").Value;

                //Is there an option in the reference options list for this code?
                bool valid = false;
                foreach (XElement option in defaultCode.Elements("option"))
                {
                    if (option.Attribute("code").Value == codeFound)
                    {
                        valid = true;
                        break;
                    }
                }

                if (!valid) _warnings.Add("The code (" + codeFound + ") for tag " + tagName + " is not valid");
            }
        }
    }
}
