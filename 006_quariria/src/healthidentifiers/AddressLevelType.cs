/*
 * An address level type record: the inherited name plus a short code, shown as "name - code" and
 * as two list columns.
 */
using lanvevel;

namespace quariria.healthidentifiers {
	using model;

	public class AddressLevelType : DataItem {
		private string _code = "";

		public string Code {
			get => _code;

			set {
				if (value != _code) {
					_code = value;
				}
			}
		}

		public override string ToString() {
			return $@"{_name} - {_code}";
		}

		public override string[] ToStringArray(int columnMode)
		{
			return new[] { _name, _code };
		}
	}
}
