using System;
using System.Xml.Linq;

namespace GP2GP.Utility
{
    /// <summary>
    /// A class to store Values
    /// </summary>
    public class Value : Base
    {
        public string code { get; set; }

        public string codeSystem { get; set; }

        public string codeSystemName { get; set; }

        public string displayName { get; set; }

        public string originalText { get; set; }

        public string value { get; set; }

        public string unit { get; set; }

        /// <summary>
        /// originalText is not reset, so it stays null until read from XML or assigned.
        /// </summary>
        private void setup()
        {
            code = string.Empty;
            codeSystem = string.Empty;
            codeSystemName = string.Empty;
            value = string.Empty;
            unit = string.Empty;
            displayName = string.Empty;
        }

        /// <summary>
        /// Renders the object as a text element
        /// </summary>
        /// <returns></returns>
        public XElement Render()
        {
            var ret = new XElement(ns + "value",
                new XAttribute(xsi + "type", "CD"), 
                getAttribute("code", Code.RenderCodeValue(code)),
                getAttribute("codeSystem", codeSystem),
                getAttribute("displayName", displayName)
                );

            if (!string.IsNullOrEmpty(originalText))
                ret.Add(new XElement(ns + "originalText", originalText));
            return ret;
        }



        /// <summary>
        /// Renders as a Result element
        /// </summary>
        /// <returns></returns>
        public XElement renderResult()
        {
            XElement ret;
            decimal d;
            double l;
            // Either parse passes for numbers like "5.2" or "1e3", rendered as a quantity;
            // anything else, including empty, becomes a string value. Parsing uses the current
            // culture.
            if (Decimal.TryParse(value, out d) || double.TryParse(value, out l))
            {
                ret= new XElement(ns+"value",
                    new XAttribute(xsi + "type", "PQ"),
                    new XAttribute ("value",value),
                    new XAttribute ("unit",unit)
                    );
            }
            else
            {
                ret= new XElement(ns + "value",
                    new XAttribute(xsi + "type", "ST"),
                    value
                    );

            }
            return ret;
        }



        /// <summary>
        /// Constructs a text object with a Code and a CodeSystem
        /// </summary>
        /// <param name="icode">The Code </param>
        /// <param name="icodeSystem">The CodeSystem of the Code</param>
        public Value(string icode, string icodeSystem)
        {
            setup();
            code = icode;
            codeSystem = icodeSystem;
        }
        /// <summary>
        /// Constructs a text object with a Code, a CodeSystem and a DisplayName
        /// </summary>
        /// <param name="icode">The Code</param>
        /// <param name="icodeSystem">The CodeSystem of the Code</param>
        /// <param name="idisplayName">The displayName of the Code</param>
        public Value(string icode, string icodeSystem, string idisplayName)
        {
            setup();
            code = icode;
            codeSystem = icodeSystem;
            displayName = idisplayName;
        }

        /// <summary>
        /// Construct an empty value object
        /// </summary>
        public Value()
        {
            setup();
        }

        /// <summary>
        /// Constructs a Value from an Xml Value object - looks in places that the code tends to go
        /// </summary>
        /// <param name="xvalue"></param>
        public Value(XElement xvalue)
        {
            setup();
            if (xvalue != null)
            {
                code = Code.ParseCodeValue(xvalue.Attribute("code").safeValue());
                codeSystem = xvalue.Attribute("codeSystem").safeValue();
                codeSystemName = xvalue.Attribute("codeSystemName").safeValue();
                displayName = xvalue.Attribute("displayName").safeValue();
                // When there is no value attribute, the element's own text is used instead.
                try { value = xvalue.Attribute("value").safeValue(); }
                catch { }
                if (String.IsNullOrEmpty(value))
                   try { value = xvalue.safeValue(); }
                   catch { }
                try { unit = xvalue.Attribute("unit").safeValue(); }
                catch { }

                // A missing originalText element leaves originalText null; the exception is
                // swallowed.
                try { originalText = xvalue.Element(ns+"originalText").Value; }
                catch { }
            }


        }


    }

}
