/*
 * Keeps in memory the live named selections for one key and writes changes through
 * DataSelectionStore.
 */
using dbx = lanvevel;

namespace quariria.helpers.selection {
	using model;

	public class SelectionList : DataList {
		private string _key;

		public SelectionList(string key) : base(null) {
			_key = key;
			Load();
		}

		public void Load() {
			DoBeginUpdate();
			// The list is cleared first, so each Load reflects only the live rows in the table.
			Clear();
			DataSelectionStore.GetUserEntryByKey(_key, r => {
				var o = new SelectionItem {
					Id    = dbx.DatabaseExtensions.to<int>("dataitemselectionid", r),
					Name  = dbx.DatabaseExtensions.to<string>("name", r)        ?? "",
					Items = dbx.DatabaseExtensions.to<string>("items", r)       ?? ""
				};
				Add(o);
			});
			DoEndUpdate();
		}

		public void Save(string name, bool inactive, string items) {
			if (inactive) {
				// Marks an inactive selection by appending "INACTIVE," to its item text.
				items += "INACTIVE,";
			}

			Save(name, items);
		}

		public void Save(string name, string items) {
			var found = FindByName<SelectionItem>(name);

			// A new name is inserted and the list reloaded to pick up its id; an existing name is
			// updated in the table and changed in place.
			if (found == null) {
				DataSelectionStore.AddUserEntry(_key, name, items);
				Load();
			}
			else {
				DataSelectionStore.UpdateUserEntry(_key, name, items);
				found.Items = items;
			}
		}

		public new void Remove(string name) {
			DataSelectionStore.DeleteEntryByKeyAndName(_key, name);
			Load();
		}
	}
}
