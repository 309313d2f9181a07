/*
 * One row of the section table that ReferenceItems builds: a domain key, the section template id
 * and section code from Constants, and the Type stored as Tprocessor.
 */
using System;


namespace GP2GP
{
    public class Domain
    {
        private string _sectionTemplateId;
        private string _code;
        private string _domain;
        private Type _Tprocessor;

        public string sectionTemplateId
        {
            get { return _sectionTemplateId; }
            set { _sectionTemplateId = value; }
        }
        public string code
        {
            get { return _code; }
            set { _code = value; }
        }
        public string domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        public Type Tprocessor
        {
            get { return _Tprocessor; }
            set { _Tprocessor = value; }
        }
    }
}
