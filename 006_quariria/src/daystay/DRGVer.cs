/*
 * Holds one DRG version number as a DataItem, assigned only when it changes. ToString and
 * ToStringArray both expose the inherited name instead of the number, and ToStringArray ignores
 * columnMode.
 */
using System;

namespace quariria.daystay
{
    /// <summary>
    /// DataItem for accessing DRGVer properties
    /// </summary>
    public class DRGVer : quariria.model.DataItem
    {
        #region Object Propeties
        private int _version = 420;
        public int Version
        {
            get { return _version; }
            set { if (value != _version) { _version = value; } }
        }


        public override string ToString()
        {
            return _name.ToString();
        }

        public override string[] ToStringArray(int columnMode)
        {
            string[] field = new string[] {
				        	this._name
			};

            return field;
        }

        #endregion
    }
}
