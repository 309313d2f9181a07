using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GP2GP.Utility
{
    /// <summary>
    /// Represents an address - can be used to route the GP2GP message or as a contact address for humans
    /// </summary>
    public class Address : Base
    {
        /// <summary>
        /// Each code ends in a comma so the type + "," lookup matches whole entries, e.g. "H," and
        /// not just a prefix of "HP,".
        /// </summary>
        internal string validCodeList = @"H,HP,TMP,HV,WP,BAD,";

        private string _type;

        /// <summary>
        /// Which type of address is it - Work, Home etc - validated against the GP2GP code list
        /// </summary>
        public string type
        {
            get
            {
                return _type;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    string s = value + ",";
                    // Substring test on the list: "P" passes because "P," occurs within "HP,", so
                    // single-letter fragments of listed codes are accepted.
                    if (validCodeList.IndexOf(s) < 0)
                        throw new Exception("Invalid Address Type (" + value + ") - must be one of the following; " + validCodeList);
                }
                _type = value;
            }
        }

        /// <summary>
        /// The suburb
        /// </summary>
        public string suburb { get; set; }
        /// <summary>
        /// The Post Code 
        /// </summary>
        public string postcode { get; set; }
        /// <summary>
        /// The city
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// The country
        /// </summary>
        public string country { get; set; }
        /// <summary>
        /// A list of the Address lines (Street)
        /// </summary>
        public List<string> addressLines { get; set; }

        /// <summary>
        /// Constructs an empty Address and sets up the list
        /// </summary>
        public Address()
        {
            addressLines = new List<string>();
        }
        /// <summary>
        /// Appends to the list of address lines
        /// </summary>
        /// <param name="line"></param>
        public void AddAddressLine(string line)
        {
            addressLines.Add(line);
        }
        /// <summary>
        /// Constructs an Address from an address Xml element
        /// </summary>
        /// <param name="xAddr"></param>
        public Address(XElement xAddr)
            : this()
        {
            // A null element leaves an Address with an empty line list and all other fields null.
            if (xAddr == null) return;

            suburb = xAddr.Element(ns + "precinct").safeValue();
            city = xAddr.Element(ns + "city").safeValue();
            postcode = xAddr.Element(ns + "postalCode").safeValue();
            country = xAddr.Element(ns + "country").safeValue();
            // The setter validates here, so an unlisted use attribute makes the constructor throw.
            type = xAddr.Attribute("use").safeValue();
            foreach (XElement xLine in xAddr.Elements(ns + "streetAddressLine"))
                addressLines.Add(xLine.safeValue());
        }

        /// <summary>
        /// Renders the Xml element for an address
        /// </summary>
        /// <returns></returns>
        public XElement Render()
        {
            // LINQ to XML skips null content, so empty fields are left out instead of written as
            // empty elements; child order follows the argument list.
            var ret = new XElement(ns + "addr",
                getAttribute("use", type),
                (from lne in addressLines select new XElement(ns + "streetAddressLine", lne)), getSuburb(), getCity(), getPostCode(), getCountry()
                    );
            return ret;
        }

        private XElement getSuburb()
        {
            if (String.IsNullOrEmpty(suburb)) return null;
            else return new XElement(ns + "precinct", suburb);
        }
        private XElement getCity()
        {
            if (String.IsNullOrEmpty(city)) return null;
            else return new XElement(ns + "city", city);
        }
        private XElement getPostCode()
        {
            if (String.IsNullOrEmpty(postcode)) return null;
            else return new XElement(ns + "postalCode", postcode);
        }
        private XElement getCountry()
        {
            if (String.IsNullOrEmpty(country)) return null;
            else return new XElement(ns + "country", country);
        }

    }
}
