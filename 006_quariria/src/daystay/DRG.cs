/*
 * Holds one DRG row as a DataItem: a code, a description, an MDC link, a group and an optional
 * effective and end date. Each setter assigns only when the new value differs from the current
 * one. ToString returns the inherited name rather than the code, while ToStringArray supplies the
 * code and description as display columns.
 */
using System;

namespace quariria.daystay
{
    /// <summary>
    /// DataItem for accessing DRG properties
    /// </summary>
    public class DRG : quariria.model.DataItem
    {
        #region Object Propeties
        private string _code="";
        public string Code
        {
            get { return _code; }
            set { if (value != _code) { _code = value; } }
        }

        private string _description="";
        public string Description
        {
            get { return _description; }
            set { if (value != _description) { _description = value; } }
        }


        /// <summary>
        /// Refers to a shared DRGMDC object rather than holding an MDC code, and stays null until
        /// one is assigned.
        /// </summary>
        private DRGMDC _mdc = null;
        public DRGMDC MDC
        {
            get { return _mdc; }
            set { if (value != _mdc) { _mdc = value; } }
        }

        private string _group="";
        public string Group
        {
            get { return _group; }
            set { if (value != _group) { _group = value; } }
        }

        private DateTime? _effective=null;
        public DateTime? Effective
        {
            get { return _effective; }
            set { if (value != _effective) { _effective = value; } }
        }

        private DateTime? _enddate=null;
        public DateTime? Enddate
        {
            get { return _enddate; }
            set { if (value != _enddate) { _enddate = value; } }
        }


        public override string ToString()
        {
            return _name.ToString();
        }

        /// <summary>
        /// columnMode is not read here, so every mode yields the same two columns: code first, then
        /// description.
        /// </summary>
        public override string[] ToStringArray(int columnMode)
        {
            string[] field = new string[] {
				        	this._code
                ,
				        	this._description
			};

            return field;
        }

        #endregion
    }
}
