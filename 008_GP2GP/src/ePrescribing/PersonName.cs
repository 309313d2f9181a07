using System;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;

namespace ePrescribing
{
    /// <summary>
    /// Represents a person's name model within GP2GP;
    /// 
    /// See entityName in Architecture specification;
    /// </summary>
    public class PersonName : Common
    {
        public string firstName { get; set; }       // First name in entity name without the middle initial
        public string middleInitials { get; set; }  // Any middle initials
        public string lastName { get; set; }        // Last name in entity name
        public string prefix { get; set; }          // Prefix in entity name e.g. Mr, Dr, Sir, Lord, Lady, etc.
        public string suffix { get; set; }          // Suffix in entity name e.g. Junior

        public string fullName
        {
            get
            {
                string displayPrefix = string.IsNullOrEmpty(prefix) ? "" : prefix.Trim() + " ";
                // With no initials this is a single space, so first and last names stay separated.
                // For example, prefix "Mr", first "X", last "Y" gives "Mr X Y".
                string displayInitials = string.IsNullOrEmpty(middleInitials) ? " " : " " + middleInitials.Trim() + " ";
                string displaySuffix = string.IsNullOrEmpty(suffix) ? "" : " " + suffix.Trim();
                // firstName and lastName must not be null. SetUp makes them empty, but a caller
                // assigning null makes this throw. The final Trim drops the stray space when
                // firstName is empty.
                return (displayPrefix + firstName.Trim() + displayInitials + lastName.Trim() + displaySuffix).Trim();
            }
        }
        /// <summary>
        /// Gets the initials of this person;
        /// </summary>
        public string initials
        {
            get
            {
                // PadRight(1) turns an empty name into " " so Substring(0, 1) cannot throw, and
                // the space is then removed. For example, first "Xa", initials "Y", last "Zb"
                // gives "XYZ".
                return (firstName.PadRight(1).Substring(0, 1) + middleInitials + lastName.PadRight(1).Substring(0, 1)).Replace(" ", "");
            }
        }
        #region Constructors
        /// <summary>
        /// Create an empty PersonName
        /// </summary>
        public PersonName()
        {
            SetUp();
        }

        /// <summary>
        /// Creates an instance of a person's name and parses from a valid GP2GP person compound;
        /// </summary>
        /// <param name="xPerson">Person compound</param>
        public PersonName(XElement xPerson)
        {
            SetUp();
            Parse(xPerson);
        }
        
        private void SetUp()
        {
            prefix = string.Empty;
            firstName = string.Empty;
            middleInitials = string.Empty;
            lastName = string.Empty;
            suffix = string.Empty;
        }

        /// <summary>
        /// Parse the "legalname" element that describes a person's name;
        /// </summary>
        /// <param name="xPerson"></param>
        private void Parse(XElement xPerson)
        {
   			// given
            var Name = xPerson.Descendants().Where(n => n.Name == ns + "given");

            foreach (XElement n in Name)
            {
                // Given names qualified "IN" are joined with no separator. Other given names are
                // joined with single spaces and trimmed below.
                if (n.Attribute("qualifier").safeValue() == "IN")
                    middleInitials += n.Value;
                else
                    firstName = firstName + n.Value + " ";
            }

            firstName = firstName.Trim();
            middleInitials = middleInitials.Trim();

            // family names
            var fName = xPerson.Descendants().Where(n => n.Name == ns + "family");
            foreach (XElement fn in fName)
            {
                lastName = lastName + fn.Value + " ";
            }

            lastName = lastName.Trim();

            // prefix
            try
            {
                // Single throws on zero or several prefix elements; either way prefix stays empty.
                var PreN = xPerson.Descendants().Where(n => n.Name == ns + "prefix").Single();
                prefix = PreN.safeValue();
            }
            catch { }
            
            // suffix
            try
            {
                var SufN = xPerson.Descendants().Where(n => n.Name == ns + "suffix").Single();
                suffix = SufN.safeValue();
            }
            catch { };

        }

        public XElement Render()
        {
            // All non-initial given names go out as one given element, so several given elements
            // read in come back merged. The given and family elements are always written, even
            // when empty.
            XElement txNode = new XElement(ns + "name",
                                    RenderPrefix(),
                                    new XElement(ns + "given", firstName),
                                    RenderInitials(),
                                    new XElement(ns + "family", lastName),
                                    RenderSuffix());

            return txNode;
        }

        private XElement RenderInitials()
        {
            XElement initials = null;
            if (!string.IsNullOrEmpty(middleInitials))
            {
                initials = new XElement(ns + "given",
                                    new XAttribute("qualifier", "IN"),
                                    middleInitials);
            }
            return initials;
        }

        private XElement RenderPrefix()
        {
            XElement pname = null;
            if (!string.IsNullOrEmpty(prefix))
            {
                pname = new XElement(ns + "prefix", prefix);
            }
            return pname;
        }

        private XElement RenderSuffix()
        {
            XElement sname = null;
            if (!string.IsNullOrEmpty(suffix))
            {
                sname = new XElement(ns + "suffix", suffix);
            }
            return sname;
        }

        #endregion
    }
}
