/*
 * Holds the state and helpers shared by the document parts: the template list, error lists filled
 * by Validate overrides and by parsing constructors, and builders for HL7 value, id and code
 * elements. Each builder passes its fields through getAttribute, so empty fields are left out of
 * the XML instead of written as empty attributes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace GP2GP
{
    using GP2GP.Utility;
    using System;

    public abstract class Common : Base
    {
        public List<Template> templates { get; set; }

        protected List<string>
            _errors = new List<string>(),
            _parsingErrors = new List<string>();
        protected DateTime emptyDob = DateTime.MinValue;

        /// <summary>
        /// Returns the live list, so callers can add to it; Participant's role checks add through
        /// this property.
        /// </summary>
        public List<String> errors
        {
            get
            {
                return _errors;
            }
        }

        /// <summary>
        /// A read-only wrapper over the same list, so it shows later additions but cannot be
        /// changed through it.
        /// </summary>
        public ReadOnlyCollection<String> allErrors
        {
            get
            {
                return new ReadOnlyCollection<string>(_errors);
            }
        }

        public List<String> parsingErrors
        {
            get
            {
                return _parsingErrors;
            }
        }

        /// <summary>
        /// The default does nothing; Participant's override clears _errors and refills it.
        /// </summary>
        public virtual void Validate()
        {
        }

        protected XElement getValue(Value value)
        {
            // Always typed PQ, and the element is returned even when every field is empty.
            XElement rtn = new XElement(ns + "value",
                new XAttribute(xsi + "type", "PQ"),
                getAttribute("value", value.value),
                getAttribute("code", value.code),
                getAttribute("codeSystem", value.codeSystem),
                getAttribute("codeSystemName", value.codeSystemName),
                getAttribute("displayName", value.displayName),
                getAttribute("unit", value.unit)
                );

            return rtn;
        }

        protected XElement getId(II Id)
        {
            if (Id == null) return null;

            // An id needs a root or an extension; with neither, the method returns null so no
            // empty id element is emitted.
            if (string.IsNullOrEmpty(Id.extension) && string.IsNullOrEmpty(Id.root)) return null;

            XElement rtn = new XElement(ns + "id",
                getAttribute("root", Id.root),
                getAttribute("extension", Id.extension)
                );

            return rtn;
        }

        protected XElement getCodeDEPRECIATED(Code code, string elementName)
        {
            if (code == null) return null;

            // This overload emits the element even when code.code is empty, whereas the
            // one-argument overload returns null in that case.
            XElement rtn = new XElement(ns + elementName,
                getAttribute("code", code.code),
                getAttribute("codeSystem", code.codeSystem),
                getAttribute("codeSystemName", code.codeSystemName),
                getAttribute("displayName", code.displayName)
                );

            return rtn;
        }

        protected XElement getCodeDEPRECIATED(Code code)
        {
            if (code == null) return null;

            if(string.IsNullOrEmpty(code.code))return null;

            XElement rtn = new XElement(ns + "code",
                getAttribute("code", code.code),
                getAttribute("codeSystem", code.codeSystem),
                getAttribute("codeSystemName", code.codeSystemName),
                getAttribute("displayName", code.displayName)
                );

            return rtn;
        }
    }
}
