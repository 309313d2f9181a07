/*
 * Root of every model class here: supplies the HL7 v3, XML Schema instance and NZ namespaces, plus
 * an attribute builder that drops empty values.
 */
using System.Xml.Linq;

namespace GP2GP
{
    public abstract class Base
    {
        protected XAttribute getAttribute(string name, string value)
        {
            if (string.IsNullOrEmpty(value)) return null;

            return new XAttribute(name, value);
        }

        protected XNamespace
            ns = "urn:hl7-org:v3",
            xsi = "http://www.w3.org/2001/XMLSchema-instance",
        nz = "http://hl7.org.nz";
    }
}
