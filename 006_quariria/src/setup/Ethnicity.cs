/*
 * One ethnicity entry; Code starts as null, which the list code treats as an empty string when
 * sorting and searching.
 */
using quariria.model;

namespace quariria.setup
{
	public class Ethnicity : DataItem
	{
		private string _code;
		public string Code
		{
			get { return _code; }
			set
			{
				if (value != _code)
				{
					_code = value;
				}
			}
		}

		public override string[] ToStringArray(int columnMode)
		{
			return new string[] { _name, _code };
		}
	}
}
