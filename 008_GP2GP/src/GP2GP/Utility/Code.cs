using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace GP2GP.Utility
{
    /// <summary>
    /// Represents a coded element.
    /// </summary>
    public class Code : Base
    {
        internal const string XSPACE_CHR = " ";
        /// <summary>
        /// Spaces in a code are swapped for an apostrophe on output and back on input, so a code
        /// that already holds an apostrophe reads back with a space.
        /// </summary>
        internal const string XSPACE_SUB_CHR = "'";

        /// <summary>
        /// Sets up all the properties to their initial value - basically sets 'code' to null
        /// </summary>
        public Code()
        {
            setUp();

        }
        /// <summary>
        /// Creates a 'real' coded element, needs code values and the code system. 
        /// </summary>
        /// <param name="icode">The code from the codeSystem</param>
        /// <param name="icodeSystem">The code system where the code is to be found</param>
        public Code(string icode, string icodeSystem)
        {
            setUp();
            code = icode;
            codeSystem = icodeSystem;
        }
        /// <summary>
        /// Creates a 'real' coded element, needs code values and the code system. 
        /// </summary>
        /// <param name="icode">The code from the codeSystem</param>
        /// <param name="icodeSystem">The code system where the code is to be found</param>
        /// <param name="idisplayName">The name of the code</param>
        public Code(string icode, string icodeSystem, string idisplayName)
        {
            setUp();
            code = icode;
            codeSystem = icodeSystem;
            displayName = idisplayName;
        }
        /// <summary>
        /// Creates a 'real' coded element, needs code values and the code system. 
        /// </summary>
        /// <param name="xcode">The code element</param>
        public Code(XElement xcode)
        {
            // A null element leaves the defaults from setUp, so the code renders as nullFlavor 'NI'.
            setUp();
            if (xcode == null) return;

            nullFlavor = xcode.Attribute("nullFlavor").safeValue();
            if (String.IsNullOrEmpty(nullFlavor))
            {  
                // Code, displayName and originalText setters all clear nullFlavor, but it is
                // already empty on this branch.
                code = ParseCodeValue(xcode.Attribute("code").safeValue());
                codeSystem = xcode.Attribute("codeSystem").safeValue();
                codeSystemName = xcode.Attribute("codeSystemName").safeValue();
                displayName = xcode.Attribute("displayName").safeValue();

                var orig = xcode.Element(ns + "originalText");
                if (orig != null)
                {
                    originalText = orig.safeValue();
                }
                // When only codeSystem or codeSystemName arrived, originalText becomes "?" so
                // Render later has something to satisfy its code-or-originalText rule.
                if (String.IsNullOrEmpty(code + displayName + originalText))
                {
                    // if there are no values other than code system and code name
                    if (!String.IsNullOrEmpty(codeSystem + codeSystemName))
                        originalText = "?";
                }
            }
            // Descendants, not Elements, so translations nested inside translations are also
            // gathered into this flat list, and each nested Code collects its own too.
            var b = from c in xcode.Descendants(ns + "translation") select c;
            foreach (var item in b)
            {
                _translations.Add(new Code(item));
            }
        }

        /// <summary>
        /// Initialises the properties
        /// </summary>
        private void setUp()
        {
            code = String.Empty;
			codeSystem = String.Empty;
			codeSystemName = String.Empty;
            displayName = string.Empty;
            originalText = string.Empty;
			// Must stay last: the preceding setters clear nullFlavor, and this is what makes a new
			// Code render as nullFlavor 'NI'.
			nullFlavor = "NI";
        }
        /// <summary>
        /// The code value
        /// </summary>
        private string _code;
        /// <summary>
        /// The code value
        /// </summary>
        public string code
        {
            get { return _code; }
            // Assigning any code, even empty, removes the null marker.
            set { nullFlavor = string.Empty; _code = value; }
        }


        /// <summary>
        /// The code system
        /// </summary>
        public string codeSystem { get; set; }
        /// <summary>
        /// The code system name
        /// </summary>
        public string codeSystemName { get; set; }
        /// <summary>
        /// The display name of the code
        /// </summary>
        private string _displayName;
        /// <summary>
        /// Getter and setter for display name which clears the value for NullFlavor as a side-effect
        /// </summary>
        public string displayName
        {
            get { return _displayName; }
            set { nullFlavor = string.Empty; _displayName = value; }
        }

        private string _originalText;
        /// <summary>
        /// Getter and setter for Original Text, which clears the value for NullFlavor as a side-effect
        /// </summary>
        public string originalText
        {
            get { return _originalText; }
            set { nullFlavor = string.Empty; _originalText = value; }
        }

        /// <summary>
        /// NullFlavor
        /// </summary>
        public string nullFlavor { get; set; }

        List<Code> _translations = new List<Code>();
        /// <summary>
        /// A list of the translations of the code
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Code> translations
        {
            // A fresh wrapper each call; changes go through AddTranslation, not through this
            // collection.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<Code>(_translations); }
        }

        #region Structure Map disaster
        /// <summary>
        /// The list of translations
        /// </summary>
        public System.Collections.ArrayList translationsArray
        {
            get
            {
                // Returns a copy, so adding to the ArrayList does not change the translations.
                var t = new System.Collections.ArrayList();
                t.AddRange(_translations);
                return t;
            }
        }
        /// <summary>
        /// Adds a translation to the collection
        /// </summary>
        /// <param name="trans"></param>
        public void AddTranslation(Code trans)
        {
            _translations.Add(trans);
        }
        #endregion

        /// <summary>
        /// Renders an XML element from the Code object
        /// </summary>
        /// <returns></returns>
        public XElement Render()
        {
            return Render("code");
        }

        /// <summary>
        /// Renders an xml element with a substituted element name
        /// </summary>
        /// <param name="elementName">The element name to be used</param>
        /// <returns></returns>
        public XElement Render(string elementName)
        {
            if (string.IsNullOrEmpty(elementName)) elementName = "code";

            if (!string.IsNullOrEmpty(nullFlavor))
                return new XElement(ns + elementName, new XAttribute("nullFlavor", nullFlavor));
            else
            {
                // Rule: without a code there must be originalText; displayName alone is not enough
                // here, unlike validate.
                if (string.IsNullOrEmpty(code))
                {
                    if (string.IsNullOrEmpty(originalText))
                        throw new Exception("A code must have either a 'code' or an 'originalText' value");
                }
                var ret = new XElement(ns + elementName, 
                    getAttribute("code", RenderCodeValue(code)), // Because codes may contain spaces, they have to be replaced with an ' to get onto the message
                    getAttribute("codeSystem", codeSystem),
                    getAttribute("codeSystemName", codeSystemName),
                    getAttribute("displayName", displayName));

                if (!string.IsNullOrEmpty(originalText))
                    ret.Add(new XElement(ns + "originalText", originalText));
                // Translations are only written on this branch; a flavoured code renders with
                // none.
                foreach (Code trans in _translations)
                    ret.Add(trans.Render("translation"));
                return ret;
            }
        }
        /// <summary>
        /// Renders an Xml Element for a drug code
        /// </summary>
        /// <param name="elementName">The element name to be used</param>
        /// <returns></returns>
        public XElement RenderDrugCode(string elementName)
        {
            if (string.IsNullOrEmpty(elementName)) elementName = "code";
            XElement ret = null;
            if (!string.IsNullOrEmpty(nullFlavor))
                ret = new XElement(ns + elementName, new XAttribute("nullFlavor", nullFlavor)); 
            else
            {
                if (string.IsNullOrEmpty(code))
                {
                    if (string.IsNullOrEmpty(originalText))
                        throw new Exception("A code must have either a 'code' or an 'originalText' value");
                }
                ret = new XElement(ns + elementName, 
                                    getAttribute("code", RenderCodeValue(code)),
                                   getAttribute("codeSystem", codeSystem),
                                   getAttribute("codeSystemName", codeSystemName),
                                   getAttribute("displayName", displayName));
                if (!string.IsNullOrEmpty(originalText))
                    ret.Add(new XElement(ns + "originalText", originalText));
            }

            // Unlike Render, translations are added even when the element is rendered as a
            // nullFlavor.
            foreach (Code trans in translations)
                ret.Add(trans.Render("translation"));
            return ret;
        }

        /// <summary>
        /// Render a value for use in Pathology results as seen in LabInterceptMessage
        /// </summary>
        /// <returns></returns>
        public XElement RenderAsValue()
        {
            // No nullFlavor or code-or-text check; all fields are written as they stand and empty
            // ones left out by getAttribute.
            var ret = new XElement(ns+"value", 
                new XAttribute(xsi + "type", "CD"),
                getAttribute("code", RenderCodeValue(code)),
                getAttribute("codeSystem", codeSystem),
                getAttribute("codeSystemName", codeSystemName),
                getAttribute("displayName", displayName));

            if (!string.IsNullOrEmpty(originalText))
                ret.Add(new XElement(ns+"originalText", originalText));
            return ret;
        }

        /// <summary>
        /// Validates the contents of the code and returns a list of validation messages
        /// </summary>
        /// <param name="domain">The domain to be used to express the error messages</param>
        /// <returns></returns>
        public List<string> validate(string domain)
        {
            var errors = new List<string>();
            // A flavoured code is reported valid and its translations are not checked.
            if (!string.IsNullOrEmpty(nullFlavor)) return errors;

            if (!String.IsNullOrEmpty(code))
            {
                if (String.IsNullOrEmpty(codeSystem))
                    errors.Add(domain +": codeSystem attribute must be present if there is a Code");
            }
            else
            {
                // Here displayName suffices when there is no code, a looser rule than Render and
                // checkValid apply.
                if (String.IsNullOrEmpty(displayName) && String.IsNullOrEmpty(originalText))
                    errors.Add(domain +": displayName or originalText must be present if there is not a Code");
            }

            foreach (var translation in _translations)
                errors.AddRange(translation.validate(domain + "-translation"));
            return errors;

        }

        /// <summary>
        /// Used to validate the internal data when creating the code
        /// </summary>
        public string checkValid
        {
            get
            {
                if (!string.IsNullOrEmpty(nullFlavor)) return string.Empty;

                if (string.IsNullOrEmpty(code) && string.IsNullOrEmpty(originalText))
                {
                    return "A code must have either a code attribute or an originalName attribute ";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates a display string for the code
        /// </summary>
        public string display
        {
            get
            {
                string retval = string.Empty;
                if (!string.IsNullOrEmpty(nullFlavor)) return retval;

                if (!String.IsNullOrEmpty(code)) retval += code;
                if (!String.IsNullOrEmpty(displayName)) retval += " (" + displayName + ")";
                if (!String.IsNullOrEmpty(originalText)) retval += " [" + originalText + "]";
                return retval;
            }
        }

        /// <summary>
        /// Creates a rendering for the code in plain HTML format for the GP2GP viewer
        /// </summary>
        public string view
        {
            get
            {
                var cdt = displayName;
                if (!String.IsNullOrEmpty(originalText))
                {
                    // Text only shows bare when nothing else exists; with just a code the result
                    // is "" plus " (text)", e.g. " (Hb)".
                    if (String.IsNullOrEmpty(code) && String.IsNullOrEmpty(displayName))
                        cdt = originalText;
                    else
                        cdt += " (" + originalText + ")";
                }
                return cdt;
            }
        }

        /// <summary>
        /// Useful static method to transform a CodeValue for rendering in Xml as a code.
        /// </summary>
        /// <param name="codeValue"></param>
        /// <returns></returns>
        public static string RenderCodeValue(String codeValue)
        {
            string retval = String.Empty;
            try
            {
                // A null input raises here and the catch turns it into an empty string.
                retval = codeValue.Replace(XSPACE_CHR, XSPACE_SUB_CHR);
            }
            catch
            {
            }
            return retval;
        }

        /// <summary>
        /// Useful static method to transform a CodeValue that has been rendered as a code in Xml for use as a .NET string.
        /// </summary>
        /// <param name="codeValue"></param>
        /// <returns></returns>
        public static string ParseCodeValue(String codeValue)
        {
            string retval = String.Empty;
            try
            {
                retval = codeValue.Replace(XSPACE_SUB_CHR, XSPACE_CHR);
            }
            catch
            {
            }
            return retval;
        }
    }
}
