/*
 * A plain holder that pairs a template oid with a description.
 */
using GP2GP.Utility;

namespace GP2GP.Utility
{
    public class Template
    {
        public string oid { get; set; }
        public string description { get; set; }
    }
}
