/*
 * Represents one problem observation in an eDischarge and converts its status between the
 * ProblemStatus enumeration and a nested status observation coded 26349005. The parsing
 * constructor applies defaults in SetUp, then runs commonParsing, then Parse, which maps the
 * status value code through a switch. renderSingleItem writes the observation back, and
 * renderProblemStatus runs the reverse switch, so each enumeration value survives a
 * parse-then-render round trip. Parsing errors are kept in _parsingErrors and merged with the code
 * check when Validate runs.
 */
using System.Linq;
using System.Xml.Linq;


namespace eDischarge
{
    public sealed class ProblemListItem : Level3Entry
    {
        /// <summary>
        /// Class and mood codes written on the rendered observation element.
        /// </summary>
        internal const string CLASS_CODE = "OBS";
        internal const string MOOD_CODE = "EVN";
        /// <summary>
        /// Written as the templateId root of every rendered observation.
        /// </summary>
        internal const string ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.3.12.1";
        /// <summary>
        /// Prefix for messages added to _parsingErrors.
        /// </summary>
        internal const string ENTRY_NAME = "Problem List Item: ";

        /// <summary>
        /// Backing field for status. SetUp sets it to Active, which is also what Parse falls back
        /// to.
        /// </summary>
        GP2GP.ProblemStatus _status;
        /// <summary>
        /// Active , Chronic , Inactive , Intermittent , Recurrent , Rule_Out , Ruled_Out , Resolved.
        /// </summary>
        internal GP2GP.ProblemStatus status{get { return _status; }set { _status = value; }}

        #region constructors
        /// <summary>
        /// Uses the default structure and generates a new id with the necessary template.
        /// </summary>
        public ProblemListItem()
        {
            // Only defaults: no status observation exists until render, where Active is written as
            // 55561003.
            SetUp();
        }
        /// <summary>
        /// Parses the data from the Element.
        /// </summary>
        public ProblemListItem(XElement xEntry)
        {
            // SetUp runs first so that whatever commonParsing and Parse assign replaces the
            // defaults, and not the other way round.
            SetUp();
            commonParsing(xEntry);
            Parse(xEntry);
        }
        #endregion constructors

        #region local methods
        private void SetUp()
        {
            code = new GP2GP.Utility.Code();
            // The id gets a fresh GUID as its root; dates and description become empty strings
            // rather than null.
            id = new GP2GP.Utility.II() { root  = System.Guid.NewGuid().ToString()};
            startDate = string.Empty;
            endDate = string.Empty;
            description = string.Empty;
            status = GP2GP.ProblemStatus.Active;
        }

        /// <summary>
        /// Maps the value code of the nested status observation to a status. Any other code,
        /// including "55561003", gives Active.
        /// </summary>
        private void Parse(XElement xObservation)
        {
            try
            {
                string statusCode = null;
                // Only direct children are searched (Elements, not Descendants). The first
                // observation whose code attribute is 26349005, the code renderProblemStatus
                // writes, wins, and later matches are ignored.
                XElement xStatus = xObservation.Elements(ns + "entryRelationship").Elements(ns + "observation")
                    .FirstOrDefault(o => o.Elements(ns + "code").Any(c => (string)c.Attribute("code") == "26349005"));
                // With no matching observation or no value element, statusCode stays null. A
                // switch on a null string matches no case and falls to default, so the status
                // becomes Active.
                if (xStatus != null && xStatus.Element(ns + "value") != null)
                {
                    statusCode = (string)xStatus.Element(ns + "value").Attribute("code");
                }
                // Example: value code 73425007 sets Inactive, and rendering that status writes
                // 73425007 back with displayName Inactive.
                switch (statusCode)
                {
                    case "90734009":
                        {
                            status = GP2GP.ProblemStatus.Chronic;
                            break;
                        }
                    case "73425007":
                        {
                            status = GP2GP.ProblemStatus.Inactive;
                            break;
                        }
                    case "7087005":
                        {
                            status = GP2GP.ProblemStatus.Intermittent;
                            break;
                        }
                    case "255227004":
                        {
                            status = GP2GP.ProblemStatus.Recurrent;
                            break;
                        }
                    case "415684004":
                        {
                            status = GP2GP.ProblemStatus.Rule_Out;
                            break;
                        }
                    case "410516002":
                        {
                            status = GP2GP.ProblemStatus.Ruled_Out;
                            break;
                        }
                    case "413322009":
                        {
                            status = GP2GP.ProblemStatus.Resolved;
                            break;
                        }
                    default:
                        {
                            status = GP2GP.ProblemStatus.Active;
                            break;
                        }
                }
            }
            catch (System.Exception ex)
            {
                // A failure is recorded under the entry name prefix, and status keeps whatever was
                // last assigned, Active from SetUp unless the switch already ran. Validate later
                // copies these messages into _errors.
                _parsingErrors.Add(ENTRY_NAME + "General Parsing Error - " + ex.Message);
            }
        }
        #endregion local methods

        #region override methods
        internal override XElement renderSingleItem()
        {
            // Child order is template, id, code, effective time, status relationship, then
            // comment. The status relationship is always present, since renderProblemStatus never
            // returns null.
            XElement entry = new XElement(ns + "observation",new XAttribute("classCode", CLASS_CODE),
                        new XAttribute("moodCode", MOOD_CODE),
                        new XElement(ns + "templateId",new XAttribute("root", ENTRY_TEMPLATE)),
                        getId(id),
                        code.Render(),
                        getEffectiveTime(startDate, endDate),
                        renderProblemStatus(),
                        renderComment(description));
            return entry;
        }
        private XElement renderProblemStatus()
        {
            // The value code uses the same code system OID as the 26349005 status code written
            // below.
            GP2GP.Utility.Code ps = new GP2GP.Utility.Code() { codeSystem = "2.16.840.1.113883.6.96" };

            // Each case is the inverse of a case in Parse. The displayNames for Rule_Out and
            // Ruled_Out use spaces and lower case instead of the enumeration names, and any value
            // not listed, Active included, writes 55561003.
            switch (status)
            {
                case GP2GP.ProblemStatus.Chronic:
                    {
                        ps.code = "90734009";
                        ps.displayName = "Chronic";
                        break;
                    }
                case GP2GP.ProblemStatus.Inactive:
                    {
                        ps.code = "73425007";
                        ps.displayName = "Inactive";
                        break;
                    }
                case GP2GP.ProblemStatus.Intermittent:
                    {
                        ps.code = "7087005";
                        ps.displayName = "Intermittent";
                        break;
                    }
                case GP2GP.ProblemStatus.Recurrent:
                    {
                        ps.code = "255227004";
                        ps.displayName = "Recurrent";
                        break;
                    }
                case GP2GP.ProblemStatus.Rule_Out:
                    {
                        ps.code = "415684004";
                        ps.displayName = "Rule out";
                        break;
                    }
                case GP2GP.ProblemStatus.Ruled_Out:
                    {
                        ps.code = "410516002";
                        ps.displayName = "Ruled out";
                        break;
                    }
                case GP2GP.ProblemStatus.Resolved:
                    {
                        ps.code = "413322009";
                        ps.displayName = "Resolved";
                        break;
                    }
                default:
                    {
                        ps.code = "55561003";
                        ps.displayName = "Active";
                        break;
                    }
            }
            // The relationship uses typeCode REFR and the status code that Parse matches on, so
            // changing 26349005 here would stop rendered items from being read back with their
            // status.
            XElement entryRelationship = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "REFR"),
                new XElement(ns + "observation", new XAttribute("classCode", "OBS"), new XAttribute("moodCode", "EVN"),
                    new XElement(ns + "code", new XAttribute("code", "26349005"),
                        new XAttribute("codeSystem", "2.16.840.1.113883.6.96"),
                        new XAttribute("displayName", "status")),
                    ps.RenderAsValue()));
            return entryRelationship;
        }

        public override void Validate()
        {
            // Clearing first keeps repeated calls from duplicating messages; parsing errors are
            // listed before the code check.
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            _errors.AddRange(localValidate());
        }

        /// <summary>
        /// Internal, so the code check can run on its own without the parsing errors that Validate
        /// adds.
        /// </summary>
        internal System.Collections.Generic.List<string> localValidate()
        {
            System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
            // A null code is reported as missing. Otherwise any non-empty checkValid text is
            // appended to the failure message, and an empty or null checkValid means no error.
            if (code == null)
            {
                errors.Add("Problem List Item: Code missing.");
            }
            else if(!(string.IsNullOrEmpty(code.checkValid)))
            {
                errors.Add("Problem List Item: Code validity check failed:" + code.checkValid);
            }
            return errors;
        }

        #endregion overrides
    }
}
