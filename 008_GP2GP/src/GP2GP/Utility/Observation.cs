/*
 * Reads one pathology observation from XML into an id, a Code and a Value. A missing code or value
 * element still gives an object, through the Code and Value null-element defaults.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace GP2GP.Utility
{
    /// <summary>
    /// A class to represent an observation from Pathology
    /// </summary>
    public class Observation
    {
        protected XNamespace ns = "urn:hl7-org:v3";

        public II Id { get; set; }

        public Code code { get; set; }

        public Value value { get; set; }

        /// <summary>
        /// Construct an observation from an XElement
        /// </summary>
        /// <param name="xObservation"></param>
        public Observation(XElement xObservation)
        {
            setUp();
            try
            {
                // If the id element or its root is missing, the exception is dropped and Id stays
                // null, because setUp does not create an Id.
                Id = new II(xObservation.Element(ns + "id").Attribute("root").Value);
            }
            catch { }

            var xFields = xObservation.Element(ns + "code");
            // A null element gives a Code with nullFlavor NI.
            code = new Code(xFields);
            var xValue = xObservation.Element(ns + "value");
            value = new Value(xValue);


        }
        
        private void setUp()
        {
            code = new Code();
            value = new Value();
        }
        
        public Observation()
        {
            setUp();
        }
    }
}
