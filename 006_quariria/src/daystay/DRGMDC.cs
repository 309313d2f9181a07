/*
 * Holds one MDC row as a DataItem with a code and a description, each assigned only when the new
 * value differs. ToString gives the inherited name, and ToStringArray gives the code then the
 * description for any columnMode.
 */
using System;

namespace quariria.daystay
{
    /// <summary>
    /// DataItem for accessing DRGMDC properties
    /// </summary>
    public class DRGMDC : quariria.model.DataItem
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


        public override string ToString()
        {
            return _name.ToString();
        }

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
