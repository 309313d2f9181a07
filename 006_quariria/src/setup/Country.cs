/*
 * One country record: the ISD, abbreviation and SACC code strings beside the Name and Id from
 * DataItem, each starting as an empty string.
 */
using quariria.model;

namespace quariria.setup
{
	public class Country : DataItem
	{
		private string _isd = "";
        public string ISD
        {
            get { return _isd;  }
            set
                { 
                    if (value != _isd)
                    {
                        _isd = value;
                    }
                }
        }

		private string _abbrev = "";
		public string Abbrev
		{
			get { return _abbrev; }
			set
			{
				if (value != _abbrev)
				{
					_abbrev = value;
				}
			}
		}

		private string _saccCode = "";
		public string SaccCode
		{
			get { return _saccCode; }
			set
			{
				if (value != _saccCode)
				{
					_saccCode = value;
				}
			}
		}

		/// <summary>
		/// Shows just the name, the same text used in the first grid column.
		/// </summary>
		public override string ToString()
		{
			return _name;
		}

		public override string[] ToStringArray(int columnMode)
		{
			return new string[] { _name, _abbrev };
		}
	}
}
