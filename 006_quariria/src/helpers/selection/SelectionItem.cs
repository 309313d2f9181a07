/*
 * A saved named selection, with its item list kept as text.
 */
using dbx = lanvevel;

namespace quariria.helpers.selection {
	using model;

	public class SelectionItem : DataItem {
		private string _items;

		public string Items { get => _items; set => _items = value; }
	}
}
