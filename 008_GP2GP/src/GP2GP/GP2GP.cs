/*
 * Holds three record types that read themselves from clinical-document XML and write themselves
 * back: a social history entry, a pregnancy entry and a warnings section. When built from XML, the
 * two Entry subclasses first apply defaults in setUp, then hand the element to commonParsing, then
 * pick out their own fields. Most per-field failures are swallowed so the object stays usable with
 * its defaults. Pregnancy renders into the same observation shape it parses. Warnings reads and
 * writes its list as a four-column table with a thead and a tbody. Each Validate rebuilds its
 * error list from scratch, so it can be called repeatedly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Linq;
using GP2GP.Utility;

namespace GP2GP
{
    #region Social History Class
    /// <summary>
    /// One social history observation: a history type chosen from the observation code, a code
    /// taken from a nested history item, and an optional comment taken from another nested
    /// observation.
    /// </summary>
    public class SocialHxItem : Entry
    {
        #region Constants
        /// <summary>
        /// SMOKING_CODE and ALCOHOL_CODE are compared with the observation's own code in the
        /// parsing constructor to choose historyType.
        /// </summary>
        internal const string SMOKING_CODE = "11367-0";
        internal const string ALCOHOL_CODE = "11331-6";
        internal const string OTHER_CODE = "29762-2";

        /// <summary>
        /// Marks a nested observation as the history item; that observation's value element becomes
        /// this entry's code.
        /// </summary>
        internal const string SOCIAL_HISTORY_ITEM_CODE = "HISTORY_ITEM";

        #endregion

        #region Variables
        string _comment;
        SocialHistoryType _historyType;
        #endregion

        #region Accessors
        public string comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
        public SocialHistoryType historyType
        {
            get { return _historyType; }
            set { _historyType = value; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Defaults shared by both constructors: one template, an empty code, a fresh GUID id and
        /// historyType other. The parsing constructor runs this first, so any field its try blocks
        /// fail to fill keeps these values.
        /// </summary>
        private void setUp()
        {
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.13.1" });
            code = new Code();
            id = new II(Guid.NewGuid().ToString());
            historyType = SocialHistoryType.other;
        }
        public SocialHxItem()
        {
            setUp();
        }

        /// <summary>
        /// Expects xEntry to wrap an observation element; if there is none, obs is null and the id
        /// line, which sits outside any try, throws to the caller.
        /// </summary>
        public SocialHxItem(XElement xEntry, ClinicalDocument clinDoc)
        {
            setUp();

            clinicalDocument = clinDoc;
            commonParsing(xEntry);


            #region Observation / act
            XElement obs = xEntry.Element(ns + "observation");
            getTemplates(obs);
            id = new II(obs.Element(ns + "id"));

            #region effective Time
            XElement xEffecTime = obs.Element(ns + "effectiveTime");
            startDate = getLowDate(xEffecTime);
            endDate = getHighDate(xEffecTime);
            #endregion

            #region Attempt to parse socialHx Type
            // A missing code element, or a code other than the two constants, leaves historyType
            // as other; the empty catch keeps a parse failure from aborting construction.
            try
            {
                Code obsCode = new Code(obs.Element(ns + "code"));
                if (obsCode.code == SMOKING_CODE)
                {
                    historyType = SocialHistoryType.smoking;
                }
                else if (obsCode.code == ALCOHOL_CODE)
                {
                    historyType = SocialHistoryType.alcohol;
                }
            }
            catch { }
            #endregion

            #region search for nested history item to set code
            try
            {
                // If several nested items match, the last one sets the code.
                IEnumerable<XElement> entryRelationships = obs.Descendants(ns + "entryRelationship").Descendants<XElement>(ns + "observation");
                // Searches below entryRelationship at any depth, so observations nested several
                // levels down also qualify.
                var historyItems = from ob
                                   in entryRelationships
                                   where (ob.safeElementAttributeValue(ns + "code", "code") == SOCIAL_HISTORY_ITEM_CODE)
                                   select ob;
                foreach (XElement historyItem in historyItems)
                {
                    XElement hi = historyItem;
                    // If a matching observation has no usable value and this throws, the catch
                    // ends the loop and code keeps whatever it last held.
                    code = new Code(hi.Element(ns + "value"));
                }
            }
            catch { }
            #endregion

            #region nested comment observation
            try
            {
                // Starts from xEntry rather than obs, so comment observations anywhere under the
                // entry are found; the last one coded 288790002 sets the comment.
                IEnumerable<XElement> entryRelationships = xEntry.Descendants(ns + "entryRelationship").Descendants<XElement>(ns + "observation");

                var historyItems = from ob
                                   in entryRelationships
                                   where (ob.safeElementAttributeValue(ns + "code", "code") == "288790002")
                                   select ob;

                foreach (XElement historyItem in historyItems)
                {
                    XElement hi = historyItem;
                    // A matching observation without a value element throws here, and the catch
                    // stops any later matches from being read.
                    comment = hi.Element(ns + "value").Value;
                }
            }
            catch { }
            #endregion
            #endregion
        }

        /// <summary>
        /// Resets _errors, carries over the problems recorded during parsing, then adds the code's
        /// own checks under the label socialHxs.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();

            // add parsing errors to error report.
            _errors.AddRange(_parsingErrors);

            _errors.AddRange(code.validate("socialHxs"));
        }
        #endregion
    }
    #endregion

    #region Pregnancy Class
    public class Pregnancy : Entry
    {
        #region Constants
        /// <summary>
        /// Codes of the child observations. The constructor switch maps each code to a field, and
        /// Render writes the fields back under the same codes. LMC_CODE is used only when rendering
        /// the care act.
        /// </summary>
        const string GRAVIDA_CODE = "161732006";
        const string PARITY_CODE = "118212000";
        const string DELIVERY_CODE = "397836004";
        const string LMC_CODE = "275305005";
        const string LMP_CODE = "21840007";
        const string EDD_CODE = "16174006";       
        #endregion

        #region Variables
        int _gravida;
        int _parity;
        string _lmp;
        DateTime _edd;
        DateTime _deliveryDate;
        bool _isCurrentPregnancy;
        string _comment;
        Performer _LMC;
        #endregion

        #region Accessors
        public int gravida
        {
            get { return _gravida; }
            set { _gravida = value; }
        }
        public int parity
        {
            get { return _parity; }
            set { _parity = value; }
        }
        public string LMP
        {
            get { return _lmp; }
            set { _lmp = value; }
        }
        public DateTime EDD
        {
            get { return _edd; }
            set { _edd = value; }
        }
        public DateTime delivery
        {
            get { return _deliveryDate; }
            set { _deliveryDate = value; }
        }
        public bool isCurrentPregnancy
        {
            get { return _isCurrentPregnancy; }
            set { _isCurrentPregnancy = value; }
        }
        public string comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
        public Performer LMC
        {
            get { return _LMC; }
            set { _LMC = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// LMC starts as a placeholder named No LMC with an empty II, so Render has a performer to
        /// write even when the source had none. LMP starts empty so renderER leaves it out.
        /// </summary>
        void setUp()
        {
            code = new Code();
            LMC = new Performer();
            LMC.name = "No LMC";
            LMC.id = new II();
            // MinValue stands for no date; Render leaves such a date out.
            delivery = DateTime.MinValue;
            EDD = DateTime.MinValue;
            LMP = string.Empty;
            
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.21.1" });
            id = new II(Guid.NewGuid().ToString());
        }
        public Pregnancy()
        {
            setUp();
        }
        
        /// <summary>
        /// Reads the status, then each child observation by code, then the LMC performer; only the
        /// status line and the gravida and parity parses can throw out of here.
        /// </summary>
        public Pregnancy(XElement xobservation, ClinicalDocument clinDoc)
        {
            setUp();
            
            clinicalDocument = clinDoc;
            commonParsing(xobservation);

            getTemplates(xobservation);

            id = new II(xobservation.Element(ns + "id"));
            code = new Code(xobservation.Element(ns + "code"));
            // Throws if statusCode or its code attribute is missing. Any value other than current,
            // such as completed, counts as a past pregnancy.
            string obstatus = xobservation.Element(ns + "statusCode").Attribute("code").Value.ToString();
            isCurrentPregnancy = (obstatus == "current" ? true : false);

            // Takes only direct entryRelationship children, but every observation at any depth
            // beneath them, so nested observations also pass through the switch.
            IEnumerable<XElement> entryRelationships = xobservation.Elements(ns + "entryRelationship").Descendants(ns + "observation").Select(er => er);

            foreach (XElement er in entryRelationships)
            {
                string erCode = er.Element(ns + "code").safeAttributeValue("code");
                // Codes not listed are recorded in _parsingErrors and otherwise ignored.
                switch (erCode)
                {
                    case LMP_CODE:
                        try { LMP = er.Element(ns + "value").Value; }
                        catch { }
                        break;
                    case EDD_CODE:
                        // Only exactly eight digits in year, month, day order parse. Any other
                        // form, for example one with a time part appended, is swallowed and EDD
                        // stays MinValue.
                        try { EDD = DateTime.ParseExact(er.Element(ns + "value").Value, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture); } catch { }
                        break;
                    case GRAVIDA_CODE:
                        // Unlike the neighbouring cases, this and the parity case are not wrapped
                        // in try, so a missing value or a non-integer such as 2.5 throws out of
                        // the constructor.
                        gravida = Int32.Parse(er.Element(ns + "value").Value);
                        break;
                    case PARITY_CODE:
                        parity = Int32.Parse(er.Element(ns + "value").Value);
                        break;
                    case DELIVERY_CODE:
                        try
                        {
                            delivery = DateTime.ParseExact(er.Element(ns + "value").Value, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                        }
                        break;
                    case "288790002":
                        try { comment = er.Element(ns + "value").Value; }
                        catch { }
                        break;
                    default:
                        _parsingErrors.Add("Pregnancy: Unknown Attribute Code:" + erCode);
                        break;
                }
            }

            #region LMC
            try
            {
                // Keeps only performers whose typeCode is PRF. A performer lacking typeCode throws
                // inside Where; the catch absorbs that, and LMC keeps whatever was set before it.
                IEnumerable<XElement> entryRelationshipsLMC = xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "act").Descendants(ns + "performer").Where(lm => lm.Attribute("typeCode").Value == "PRF");
                foreach (XElement er in entryRelationshipsLMC)
                {
                    // Each match replaces the previous one, so the last PRF performer becomes the
                    // LMC.
                    LMC = new Performer(er);
                }
            }
            catch { }
            #endregion
        }
        /// <summary>
        /// Children are emitted in a fixed order. Null results from renderER are dropped by
        /// XElement. Gravida and parity always appear, because an int, even 0, becomes a non-empty
        /// string such as "0".
        /// </summary>
        public XElement Render()
        {
            XElement retElement = new XElement(ns + "entry",
                new XElement(ns + "observation",
                    new XAttribute("classCode", "COND"),
                    new XAttribute("moodCode", "EVN"),
                    templates.Select(t => getTemplateElement(t)),
                    getId(id),
                    code.Render(),
                    new XElement(ns + "statusCode", new XAttribute("code", (isCurrentPregnancy ? "current" : "past"))),
                    renderER(GRAVIDA_CODE, gravida.ToString(), "Gravida"),
                    renderER(PARITY_CODE, parity.ToString(), "Para"),
                    renderER(LMP_CODE, LMP, "LMP"),
                    renderER(EDD_CODE, EDD == DateTime.MinValue ? null : EDD.ToString("yyyyMMdd"), "EDD"),
                    renderER("288790002", comment, "Comment"),
                    renderLMC(LMC),
                    renderER(DELIVERY_CODE, delivery == DateTime.MinValue ? null : delivery.ToString("yyyyMMdd"), "Delivery Date"),
                    commonRendering().Select(s => s)
                )
            );

            return retElement;
        }

        /// <summary>
        /// Every value is written with type ST, so numbers and dates go out as text; an EDD, for
        /// instance, arrives here already formatted as its eight-digit yyyyMMdd string.
        /// </summary>
        private XElement renderER(string icode, string erValue, string display)
        {
            XElement ret = null;
            // A null or empty value leaves the whole entryRelationship out; LMP, comment and unset
            // dates are the ones that can be omitted.
            if (!String.IsNullOrEmpty(erValue))
            {
                ret = new XElement(ns + "entryRelationship",
                    new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "observation",
                        new XAttribute("classCode", "COND"),
                        new XAttribute("moodCode", "EVN"),
                        new XElement(ns + "code", new XAttribute("code", icode), new XAttribute("codeSystem", "2.16.840.1.113883.6.96"), new XAttribute("displayName", display)),
                        new XElement(ns + "value", new XAttribute(xsi + "type", "ST"), erValue)
                              )

                );
            }
            return ret;

        }

        /// <summary>
        /// Returns null only for a null performer; the default LMC from setUp is not null, so the
        /// perinatal care act is written even when no LMC was parsed.
        /// </summary>
        private XElement renderLMC(Performer lmc)
        {
            if (lmc == null) return null;
            XElement ret = new XElement(ns + "entryRelationship",
                new XAttribute("typeCode", "COMP"),
                new XElement(ns + "act",
                    new XAttribute("classCode", "ACT"),
                    new XAttribute("moodCode", "DEF"),
                    (new Code()
                    {
                        code = LMC_CODE,
                        codeSystem = "2.16.840.1.113883.6.96",
                        displayName = "perinatal care"
                    }.Render()),
                    getLMC(lmc)
                    )
            );
            return ret;
        }

        /// <summary>
        /// Only the performer's id and name are written, wrapped in assignedEntity and
        /// assignedPerson.
        /// </summary>
        XElement getLMC(Performer lmc)
        {
            XElement ret = new XElement(ns + "performer",
                new XAttribute("typeCode", "PRF"),
                new XElement(ns + "assignedEntity",
                    lmc.id.Render(),
                    new XElement(ns + "assignedPerson",
                        new XElement(ns + "name", lmc.name)
                        )
                    )
                );
            return ret;
        }
        
        /// <summary>
        /// Checks only the code; the list is cleared first, so repeated calls do not pile up
        /// errors.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            _errors.AddRange(code.validate("pregnancy"));
        }

        #endregion

    }


    #endregion

    #region Warnings Class
    public class Warnings : Section, IRender
    {
        /// <summary>
        /// Backing list in insertion order. Parse and getSample both append without clearing it, so
        /// parsing the same section twice yields each row twice.
        /// </summary>
        List<Warning> _warnings = new List<Warning>();

        /// <summary>
        /// Wraps the live list, so warnings added later show through, but callers cannot add or
        /// remove through it.
        /// </summary>
        public ReadOnlyCollection<Warning> warnings
        {
            get
            {
                return new ReadOnlyCollection<Warning>(_warnings);                
            }
        }

        /// <summary>
        /// Builds a new untyped copy on every read; changes to the copy do not affect the section.
        /// </summary>
        public ArrayList warningArray
        {
            get
            {                
                return new ArrayList(_warnings);

            }
        }

        public void AddWarning(Warning warning)
        {
            _warnings.Add(warning);
        }

        public override Dictionary<int, string> getSampleList()
        {
            return new Dictionary<int, string>() { { 1, "Single Warning" } };
        }

        /// <summary>
        /// Ignores sampleId, appends one fixed warning and renders the whole section, so any
        /// warnings already held appear alongside it.
        /// </summary>
        public override XElement getSample(int sampleId)
        {
            Warning warning = new Warning();
            warning.warning = "Has a big dog";
            warning.date = "2001";
            warning.comment = "Always ring first";
            warning.enteredBy = "A. Receptionist";
            AddWarning(warning);
                        
            return Render(ns);
        }

        public Warnings()
        {
            setup();
        }

        public Warnings(XElement xWarnings)
        {
            setup();
        }

        void setup()
        {
            sectionCode = new Code()
            {
                code = "42526-1",
                displayName = "Warnings",
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };
            templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.11" });
        }


        /// <summary>
        /// Expects text, then table, then tbody rows of td cells; it throws if text or table is
        /// missing.
        /// </summary>
        public override void Parse(XElement xWarnings)
        {
            sectionText = xWarnings.Element(ns + "text").Element(ns + "table");

            foreach (XElement warning in sectionText.Elements(ns + "tbody").Elements<XElement>(ns + "tr"))
            {
                Warning line = new Warning();
                // Cell position decides the field: cell 1 is warning, 2 date, 3 comment, 4
                // enteredBy. A fifth or later cell is ignored, and a row with fewer cells leaves
                // the rest as a new Warning has them.
                int seq = 1;

                foreach (XElement td in warning.Elements(ns + "td"))
                {
                    string tdContent = string.Empty;
                    try { tdContent = td.Value.ToString(); }
                    catch { }

                    if (seq == 1) { line.warning = tdContent; }
                    else if (seq == 2) { line.date = tdContent; }
                    else if (seq == 3) { line.comment = tdContent; }
                    else if (seq == 4) { line.enteredBy = tdContent; }

                    seq++;
                }
                AddWarning(line);
            }
        }


        /// <summary>
        /// An empty list returns null so the section is left out. Otherwise the rendered table is
        /// also stored in sectionText before BaseRender builds the section.
        /// </summary>
        public override XElement Render(XNamespace ns)
        {
			if (_warnings.Count == 0) return null;

			voRender sectionVO = new voRender();
			sectionVO.text = getText(ns);
			sectionVO.title = "Warnings";
			sectionText = sectionVO.text;
			return BaseRender(sectionVO);
        }
        
        /// <summary>
        /// One row per warning in list order, under a fixed header whose column order matches the
        /// cell positions Parse reads.
        /// </summary>
        public XElement getText(XNamespace ns)
        {
            XElement tableElement = new XElement(ns + "table",
                               new XElement(ns + "thead",
                                   new XElement(ns + "tr",
                                       new XElement(ns + "th", "Warning"),
                                       new XElement(ns + "th", "Date"),
                                       new XElement(ns + "th", "Comments"),
                                       new XElement(ns + "th", "Entered By")
                           )),
                          new XElement(ns + "tbody", _warnings.Select(w => new XElement(ns + "tr",
                               new XElement(ns + "td", w.warning),
                               new XElement(ns + "td", w.date),
                               new XElement(ns + "td", w.comment),
                               new XElement(ns + "td", w.enteredBy)
                   )))); 

			return tableElement;
        }
        
    }
    #endregion
}
