using System;
using System.Collections.Generic;
using lanvevel;

namespace quariria.udf
{
	/// <summary>
	/// The visual acuity equivalents: each row of dbo.u_visualacuity holds one acuity written in
	/// every notation, in the order of the VA format numbers (u_aoption.[vaformat],
	/// u_medical.[lvaformat]/[rvaformat]).
	/// </summary>
	public static class VAValues
	{
		private static readonly string[] Formats = { "vas", "mar", "logmar", "s1", "s4", "s5", "s6", "s63", "s20", "dec", "vasesa" };
		private static List<string[]> _rows;

		/// <summary>
		/// The value written in the given format; a value not in the table, or a format beyond
		/// it, comes back as it is.
		/// </summary>
		public static string ConvertedValue(string value, int format)
		{
			if (string.IsNullOrWhiteSpace(value) || format < 0 || format >= Formats.Length) return value;
			if (_rows == null)
			{
				var rows = new List<string[]>();
				("select [" + string.Join("], [", Formats) + "] from dbo.u_visualacuity").with("", r =>
				{
					var row = new string[Formats.Length];
					for (int i = 0; i < Formats.Length; i++) row[i] = (r.to<string>(Formats[i]) ?? "").Trim();
					rows.Add(row);
				});
				_rows = rows;
			}
			foreach (string[] row in _rows)
				if (Array.Exists(row, v => string.Equals(v, value.Trim(), StringComparison.OrdinalIgnoreCase)))
					return row[format];
			return value;
		}
	}
}
