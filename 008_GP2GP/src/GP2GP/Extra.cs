/*
 * Models one coded act with free text, start and end dates, performers and an optional coded
 * value, which it reads from and writes to an entryRelationship element. Both constructors run
 * setUp first, so every field has a default before the XML constructor overwrites what it finds
 * under the act child. Parse failures are recorded in _parsingErrors instead of being thrown.
 * Render emits the same structure back: entryRelationship, act, templates, code, text, effective
 * time, performers, then the nested coded-value observation, leaving out parts that are empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using GP2GP.Utility;

namespace GP2GP
{
    /// <summary>
    /// This will be a catch-all class which can extend into other gas like Pathology and medication etc.
    /// </summary>
    public class Extra : BodyBase
    {
        /// <summary>
        /// Written as the typeCode attribute of the outer entryRelationship in Render; setUp gives
        /// it COMP and the XML constructor never changes it.
        /// </summary>
        private String _typeCode;

        internal String typeCode
        {
            get { return _typeCode; }
            set { _typeCode = value; }
        }

        private Code _code;

        internal Code code
        {
            get { return _code; }
            set { _code = value; }
        }

        /// <summary>
        /// Filled from the code of an observation nested under an entryRelationship when parsing,
        /// and rendered back by getCodedValue only when it has a code or original text.
        /// </summary>
        private Code _codedValue;

        public Code codedValue
        {
            get { return _codedValue; }
            set { _codedValue = value; }
        }


        private string _text;

        public string text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary>
        /// Set true only when the parsed act's templateId root equals the OID that setUp adds to
        /// templates; it stays false for default-constructed objects and for any other template.
        /// </summary>
        private bool _parsed;

        public bool parsed
        {
            get { return _parsed; }
            set { _parsed = value; }
        }

        private string _startDate;
        /// <summary>
        /// yyyymmdd or yyyymmddhhmmss
        /// </summary>
        public string startDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        private string _endDate;

        /// <summary>
        /// yyyymmdd or yyyymmddhhmmss
        /// </summary>
        public string endDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        /// <summary>
        /// Alias for startDate: reading or writing it goes straight through to the same field.
        /// </summary>
        public string date
        {
            get { return startDate; }
            set { startDate = value; }
        }

        private List<Performer> _performers = new List<Performer>();

        /// <summary>
        /// Wraps the live list without copying, so later addPerformer calls show up in a collection
        /// already handed out, but callers cannot add through it.
        /// </summary>
        public ReadOnlyCollection<Performer> performers
        {
            get
            {
                return new ReadOnlyCollection<Performer>(_performers);
            }
        }

        /// <summary>
        /// Copies the performers into a new ArrayList on each read, so changes to the returned list
        /// do not touch this object.
        /// </summary>
        public ArrayList performersArray
        {
            get { return new ArrayList(_performers); }
        }

        public void addPerformer(Performer performer)
        {
            _performers.Add(performer);
        }

        internal void clearPerformers()
        {
            _performers.Clear();
        }

        private bool _IsNumber;

        public bool isNumber
        {
            get { return _IsNumber; }
            set { _IsNumber = value; }
        }

        /// <summary>
        /// Use this to display the text in physical HealthStats - will include displayName as well as the test name <br/>
        /// No longer used as Physicals are being removed , <see cref="getText"/> is used to indoctrinate tags
        /// </summary>
        public string display
        {
            // A trailing space is always appended; for example displayName Weight and text 70kg
            // give "Weight: 70kg ", and an empty displayName gives "70kg ".
            get
            {
                if (string.IsNullOrEmpty(code.displayName))
                {
                    return this.text + " ";
                }
                return code.displayName + ": " + this.text + " ";

            }
        }

        public Extra()
        {
            setUp();
        }

        /// <summary>
        /// Gives every instance non-null code and codedValue and empty strings for text and dates,
        /// so Render and display work before any parsing; it also adds the template OID that the
        /// XML constructor compares against.
        /// </summary>
        private void setUp()
        {
            this.code = new Code();
            this.codedValue = new Code();
            this.typeCode = "COMP";
            this.code.displayName = "";
            this.text = String.Empty;
            this.code.codeSystem = "2.16.840.1.113883.6.1";
            this.startDate = "";
            this.endDate = "";
            this.templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.26" });
        }

        /// <summary>
        /// Reads only the act child of er; if there is none, the object keeps the setUp defaults
        /// and no error is recorded. Exceptions are caught and added to _parsingErrors, so fields
        /// read before a failure keep their parsed values and the rest keep defaults.
        /// </summary>
        public Extra(XElement er)
        {
            setUp();
            string templateId = "";
            try
            {

                if (er.Element(ns + "act") != null)
                {
                    XElement act = er.Element(ns + "act");
                    // A missing templateId element or root attribute throws here and lands in the
                    // outer catch, leaving code, text and dates at their defaults.
                    templateId = act.Element(ns + "templateId").Attribute("root").Value;
                    if (templateId == "2.16.840.1.113883.2.18.7.2.26")
                        parsed = true;

                    XElement xCode = act.Element(ns + "code");
                    code = new Code(xCode);
                    if (act.Element(ns + "text") != null)
                        text = act.Element(ns + "text").Value;
                    string low = act.Element(ns + "effectiveTime").safeElementAttributeValue(ns + "low", "value");
                    string high = act.Element(ns + "effectiveTime").safeElementAttributeValue(ns + "high", "value");

                    // low and high are applied independently, so an interval with only high sets
                    // endDate and leaves startDate empty.
                    if (!string.IsNullOrEmpty(high))
                        this.endDate = high;

                    if (!string.IsNullOrEmpty(low))
                        this.startDate = low;

                    // Fallback for a single point in time: an effectiveTime with value 20040101
                    // and no low or high makes startDate 20040101 while endDate stays empty.
                    if (string.IsNullOrEmpty(high) && string.IsNullOrEmpty(low))
                    {
                        string effectiveTime = act.safeElementAttributeValue(ns + "effectiveTime", "value");
                        if (!string.IsNullOrEmpty(effectiveTime))
                            this.startDate = effectiveTime;
                    }

                    // Descendants searches the whole er subtree, not only the act, so performers
                    // nested at any depth are collected.
                    var xPerformers = er.Descendants(ns + "performer")
                       .Select(p => p);
                    // The coded-value try sits inside this one, so a failure while building a
                    // Performer skips the coded-value parse as well.
                    try
                    {
                        foreach (XElement x in xPerformers.ToList())
                        {
                            _performers.Add(new Performer(x));
                        }
                        try
                        {
                            // Every entryRelationship under er is visited and each one overwrites
                            // codedValue, so the last in document order wins; one without an
                            // observation makes Element return null and the next call throws,
                            // which stops the loop and records an error.
                            var codedValueX = er.Descendants(ns + "entryRelationship")
                            .Select(erCV => erCV.Element(ns + "observation").Element(ns + "code"));
                            foreach (XElement xCode2 in codedValueX)
                            {
                                this.codedValue = new Code(xCode2);
                            }
                        }
                        catch (Exception e)
                        {
                            _parsingErrors.Add("Error parsing extra " + e.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        _parsingErrors.Add("Error parsing extra " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                _parsingErrors.Add("Extra parsing: " + e.Message);
            }
        }

        /// <summary>
        /// Populates the Clinical Document
        /// </summary>
        /// <returns></returns>
        public XElement Render()
        {
            // XElement ignores null content, so getText and getCodedValue returning null simply
            // drop those elements; the child order here is the element order in the output.
            var element = new XElement(ns + "entryRelationship",
                new XAttribute("typeCode", this.typeCode),
                    new XElement(ns + "act",
                        new XAttribute("classCode", "ACT"),
                        new XAttribute("moodCode", "EVN"),
                        from t in templates select getTemplateElement(t),
                        code.Render(""),
                        getText(),
                        getEffectiveTime(startDate, endDate),
                        from performer in this.performers select performer.Render(),
                        getCodedValue()
                    )
                 );

            return element;
        }

        /// <summary>
        /// Returns null, and so adds nothing to Render's output, when codedValue is null or has
        /// neither a code nor original text.
        /// </summary>
        public XElement getCodedValue()
        {
            if (this.codedValue == null) return null;
            if (string.IsNullOrEmpty(codedValue.code) && string.IsNullOrEmpty(codedValue.originalText)) return null;
            var element = new XElement(ns + "entryRelationship",
                new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "observation",
                        new XAttribute("moodCode", "EVN"),
                        new XAttribute("classCode", "OBS"),
                        codedValue.Render()
                    )
             );

            return element;
        }

        private XElement getText()
        {
            // An empty text yields no text element at all rather than an empty one.
            if (string.IsNullOrEmpty(text)) return null;
            return new XElement(ns + "text", text);
        }
    }
}
