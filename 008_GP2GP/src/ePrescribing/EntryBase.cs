/*
 * Holds an entry's identifier and code, fills them from an XML element's id and code children, and
 * by default renders no element.
 */
using GP2GP;
using GP2GP.Utility;
using System.Xml.Linq;

namespace ePrescribing
{
    public abstract class EntryBase : BodyBase
    {
        private II _id;
        public II id
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }

        private Code _code;
        public Code code
        {
            get { return _code; }
            set { _code = value; }
        }


        /// <summary>
        /// Reads the id and code children under the ns namespace; a missing child leaves its
        /// property as it was rather than clearing it.
        /// </summary>
        internal void commonParsing(XElement xEntry)
        {
            if (xEntry.Element(ns + "id") != null)
            {
                id = new II(xEntry.Element(ns + "id"));
            }
            if (xEntry.Element(ns + "code") != null)
            {
                code = new Code(xEntry.Element(ns + "code"));
            }
        }
        /// <summary>
        /// Returns null unless a derived type overrides it.
        /// </summary>
        internal virtual XElement renderSingleItem()
        {
            return null;
        }
    }

   
}
