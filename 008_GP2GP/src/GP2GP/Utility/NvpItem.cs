/*
 * Holds one coded name-value pair: the four fields of a code plus a text value, set either through
 * the properties or read from an XML item element.
 */
using System.Xml.Linq;

namespace GP2GP.Utility
{
    public class NvpItem :  Base
    {
        private string _code;
        public string code { get { return _code; } set { _code = value; } }

        private string _codeSystem;
        public string codeSystem { get { return _codeSystem; } set { _codeSystem = value; } }

        private string _codeSystemName;
        public string codeSystemName { get { return _codeSystemName; } set { _codeSystemName = value; } }

        private string _displayName;
        public string displayName { get { return _displayName; } set { _displayName = value; } }

        private string _text;
        public string text { get { return _text; } set { _text = value; } }

        public NvpItem()
        {
        }

        public NvpItem(XElement xItem)
        {
            // The code child, in the ns namespace, is read through Code, and its four fields are
            // copied. The text comes from the value child. If there is no value child, Element
            // returns null and the .Value call throws.
            Code code = new Code(xItem.Element(ns + "code"));
            this.code = code.code;
            this.codeSystem = code.codeSystem;
            this.codeSystemName = code.codeSystemName;
            this.displayName = code.displayName;
            this.text = xItem.Element(ns + "value").Value;
        }
    }
}
