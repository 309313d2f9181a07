using System;
using System.Text;
using quariria.model;
using quariria.setup;
namespace quariria.fin.orgs
{
    public class AdditionalRule : Rule
    {
		#region Property backingfields
        /// <summary>
        /// Row Id (u_masterrule.[masterruleid]), key field.
        /// </summary>
		private int _id;
	    /// <summary>
        /// Row Id (u_masterrule.[masterruleid]), key field.
        /// </summary>
        public int Id
        {
			get { return _id; }
			set
            {
                if (value != _id)
                {
					_id = value;
                }
            }
        }

        /// <summary>
        /// Related <see cref="BusRule"/> (u_masterrule.[fk_busrule_busruleid]), associated business condition association id.
        /// </summary>
		private BusRule _busRule;
	    /// <summary>
        /// Related <see cref="BusRule"/> (u_masterrule.[fk_busrule_busruleid]), associated business condition association id.
        /// </summary>
        public BusRule BusRule
        {
			get { return _busRule; }
			set
            {
                _busRule = value;
            }
        }

        /// <summary>
        /// VFP rule (u_masterrule.[vfprule]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private string _ruleType;
	    /// <summary>
        /// VFP rule (u_masterrule.[vfprule]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public string RuleType
        {
			get { return _ruleType; }
			set
            {
                if (value != _ruleType)
                {
					_ruleType = value;
                }
            }
        }

        /// <summary>
        /// VFP rule condition (u_masterrule.[age]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private bool _age;
	    /// <summary>
        /// VFP rule condition (u_masterrule.[age]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public bool Age
        {
			get { return _age; }
			set
            {
                if (value != _age)
                {
					_age = value;
                }
            }
        }

        /// <summary>
        /// VFP rule condition (u_masterrule.[agestart]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private int _ageStart;
	    /// <summary>
        /// VFP rule condition (u_masterrule.[agestart]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public int AgeStart
        {
			get { return _ageStart; }
			set
            {
                if (value != _ageStart)
                {
					_ageStart = value;
                }
            }
        }

        /// <summary>
        /// VFP rule condition (u_masterrule.[ageend]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private int _ageEnd;
	    /// <summary>
        /// VFP rule condition (u_masterrule.[ageend]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public int AgeEnd
        {
			get { return _ageEnd; }
			set
            {
                if (value != _ageEnd)
                {
					_ageEnd = value;
                }
            }
        }

        /// <summary>
        /// VFP rule condition (u_masterrule.[genderrule]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private GenderRule _genderRule;
	    /// <summary>
        /// VFP rule condition (u_masterrule.[genderrule]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public GenderRule GenderRule
        {
			get { return _genderRule; }
			set
            {
                if (value != _genderRule)
                {
					_genderRule = value;
                }
            }
        }

        /// <summary>
        /// VFP rule condition (u_masterrule.[warningcodes]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private string _warningCodes;
	    /// <summary>
        /// VFP rule condition (u_masterrule.[warningcodes]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public string WarningCodes
        {
			get { return _warningCodes; }
			set
            {
                if (value != _warningCodes)
                {
					_warningCodes = value;
                }
            }
        }

        /// <summary>
        /// VFP rule condition (u_masterrule.[warningnumber]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private int _warningNumber;
	    /// <summary>
        /// VFP rule condition (u_masterrule.[warningnumber]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public int WarningNumber
        {
			get { return _warningNumber; }
			set
            {
                if (value != _warningNumber)
                {
					_warningNumber = value;
                }
            }
        }

        /// <summary>
        /// VFP rule condition (u_masterrule.[warningdays]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private int _warningDays;
	    /// <summary>
        /// VFP rule condition (u_masterrule.[warningdays]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public int WarningDays
        {
			get { return _warningDays; }
			set
            {
                if (value != _warningDays)
                {
					_warningDays = value;
                }
            }
        }

        /// <summary>
        /// VFP rule condition (u_masterrule.[warningmessage]), used in all hmv41 and earlier code, still used here.
        /// </summary>
		private string _warningMessage;
	    /// <summary>
        /// VFP rule condition (u_masterrule.[warningmessage]), used in all hmv41 and earlier code, still used here.
        /// </summary>
        public string WarningMessage
        {
			get { return _warningMessage; }
			set
            {
                if (value != _warningMessage)
                {
					_warningMessage = value;
                }
            }
        }

        #endregion

        #region Constructor
        public AdditionalRule() : base()
        {        
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns true if the rule applies if the rule is marked up for with conditions.
        /// </summary>
        /// <param name="birthDate">Uses the patient's birth date.</param>
        /// <param name="gender">Uses the patient's gender.</param>
        /// <returns>True or false.</returns>
        public bool RuleApplies(DateTime? birthDate, string gender)
        {
            //set the initial position of the flag
            bool ruleFlag = true;
            //check if the rule is a pathology bundling rule
            if (_ruleType == "V1")
            {
                // Without a birth date the age condition is skipped, so the rule still applies on
                // gender alone.
                if (_age)
                {
                    //see if the patient has a birth date
                    if (birthDate != null)
                    {
                        //calculate the age of the client on the current date
                        TimeSpan ageTimeSpan = new TimeSpan(System.DateTime.Now.Ticks - birthDate.Value.Ticks);
                        //get the number of years
                        int patientAge = (int)Math.Floor(ageTimeSpan.Days / 365.25);
                        //check that the age falls within range of the rule
                        if (patientAge < _ageStart | patientAge > _ageEnd)
                        {
                            //the patient does not fit within the correct age range
                            ruleFlag = false;
                        }
                    }
                }
                //check for a gender specific rule
                if (_genderRule == GenderRule.Female & gender == "M")
                {
                    //the rule is only for females, so the flag is set to false
                    ruleFlag = false;
                }
                // Non-bitwise & evaluates both sides. Any gender string other than "M" or "F"
                // passes both checks.
                if (_genderRule == GenderRule.Male & gender == "F")
                {
                    //the rule is only for males, so the flag is set to false
                    ruleFlag = false;
                }
            }

            //return the flag value
            return ruleFlag;
        }

        public void DecodeVFPRule(string vfpRule)
        {
            // Fields are '~'-separated with the rule type first, e.g. "V1~1~5~12~0" gives Age
            // true, AgeStart 5, AgeEnd 12, and gender value 0. A V1 or V2 string needs at least
            // five fields or the index throws, and any non-numeric number field makes int.Parse
            // throw.
            string[] fields = vfpRule.Split('~');
            _ruleType = fields[0];
            // Other rule types set only _ruleType and leave every other field as it was.
            if (_ruleType == "V1")
            {
                _age = fields[1] == "1";
                _ageStart = int.Parse(fields[2]);
                _ageEnd = int.Parse(fields[3]);
                _genderRule = (GenderRule) int.Parse(fields[4]);
            }
            else if (_ruleType == "V2")
            {
                // Only fields[4] becomes the message, so a message holding '~' comes back cut
                // short after Encode and Decode.
                _warningCodes = fields[1];
                _warningNumber = int.Parse(fields[2]);
                _warningDays = int.Parse(fields[3]);
                _warningMessage = fields[4];
            }
        }

        public string EncodeVFPRule()
        {
            // The output is read back by DecodeVFPRule, so the field order here must match it
            // exactly. An unknown type still gets a trailing "~", e.g. "X~".
            StringBuilder value = new StringBuilder(_ruleType);
            value.Append("~");
            if (_ruleType == "V1")
            {
                // Age is written as "1" or "0" because Decode treats only "1" as true.
                if (_age)
                    value.Append("1~");
                else
                    value.Append("0~");
                // The gender rule is stored as its integer value so that Decode's cast restores
                // the same enum member.
                value.Append(_ageStart).Append("~").Append(_ageEnd).Append("~").Append((int) _genderRule);
            }
            else if (_ruleType == "V2")
            {
                value.Append(_warningCodes).Append("~").Append(_warningNumber.ToString()).Append("~").Append(_warningDays.ToString()).Append("~").Append(_warningMessage);
            }
            return value.ToString();
        }

        public override string ToString()
        {
            // A linked business rule takes precedence over any VFP description.
            if (_busRule != null)
                return _busRule.ToString();
            else if (_ruleType == "V1")
            {
                string result = "";
                if (_genderRule == GenderRule.Male)
                    result += " for Males";
                else if (_genderRule == GenderRule.Female)
                    result += " for Females";
                if (_age)
                {
                    // " when" is added only when no gender wording comes first, e.g. "... when
                    // aged between 5 and 12" versus "... for Males aged between 5 and 12".
                    if (_genderRule == GenderRule.None)
                        result += " when";
                    result += " aged between " + _ageStart + " and " + _ageEnd;
                }
                return base.ToString() + result;
            }
            else if (_ruleType == "V2")
                return "Show warning if " + _warningCodes + " have been used " + _warningNumber + " times in the last " + _warningDays + " days.";
            else
                return "";
        }
        #endregion

    }
}
