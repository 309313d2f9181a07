/*
 * Holds one telecom entry: a use code and a contact value. It is built empty, from an XML element,
 * or by setting its properties, and Render writes it back as a telecom element. The use code is
 * checked against a fixed list whenever it is set.
 */
using System.Xml.Linq;
using System;

namespace GP2GP.Utility
{
    public class Tel : Base
    {
        /// <summary>
        /// A use is accepted when the value plus a comma appears in this string. For example, "WP"
        /// passes and "XX" throws.
        /// </summary>
        internal string validCodeList = @"H,HP,HV,BIR,TMP,WP,AS,EC,MC,PG,";
        private string _type;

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
                    if (validCodeList.IndexOf(s) < 0)
                        throw new Exception("Invalid Telecom Type (" + value + ") - must be one of the following; " + validCodeList);
                }
                _type = value;
            }
        }

        public string value { get; set; }

        public XElement Render()
        {
            return new XElement(ns + "telecom",
                new XAttribute("use",type),
                new XAttribute("value",value)
                );
        }

        public Tel()
            : base()
        {

        }

        public Tel(XElement el)
        {
            // A null element leaves both type and value unset.
            if (el == null) return;
            // This goes through the type setter, so an unknown use code in the XML throws from
            // this constructor.
            type = el.safeAttributeValue("use");
            value = el.safeAttributeValue("value");
         }




    }
}
