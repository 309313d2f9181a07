/*
 * Contract for objects that build themselves as an XML element under a given namespace and can
 * check themselves.
 */
using System.Xml.Linq;

namespace GP2GP
{
    public interface IRender
    {
        XElement Render(XNamespace ns);
        void Validate();
    }
}
