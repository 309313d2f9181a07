/*
 * Keeps the address level types from dbo.r_addressleveltype as a shared, sorted list. All builds
 * the list on first access and reloads it whenever it reports itself expired. Load merges each row
 * into the list by id and refreshes its code. Filter copies matching items into a new, unshared
 * list for display. ColumnNames, ColumnWidths and the item's ToStringArray supply the same two
 * columns.
 */
using dbx = lanvevel;

namespace quariria.healthidentifiers {
	using System;

	public class AddressLevelTypes : quariria.model.DataList {
		private static AddressLevelTypes _all;

		public static AddressLevelTypes All {
			get {
				if (_all == null) {
					_all = new AddressLevelTypes(null);
					_all.Load();
				}
				else if (_all.Expired) {
					_all.Load();
				}

				return _all;
			}
		}

		public AddressLevelTypes(model.DataItem owner) : base(owner) { }

		public AddressLevelType Add(int? id, string name) {
			AddressLevelType o = base.Add<AddressLevelType>(id, name);
			return o;
		}

		public AddressLevelType FindById(int? id) {
			return base.FindById<AddressLevelType>(id);
		}

		public AddressLevelType FindByName(string name) {
			return base.FindByName<AddressLevelType>(name);
		}

		public AddressLevelType FindByCode(string code)
		{
			// Exact, case-sensitive comparison against the trimmed code; returns the first match,
			// or null when none matches.
			return (AddressLevelType)_list.Find(d => ((AddressLevelType)d).Code == code);
		}

		public void Load() {
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			dbx.DatabaseExtensions.with(@"select * from dbo.r_addressleveltype", "", r => {
				// A row whose id is already listed reuses that item, so a repeat Load keeps the
				// item's name and only updates its code; Load itself never removes items.
				var o = FindById(dbx.DatabaseExtensions.to<int?>("addressleveltypeid", r));

				if (o == null) {
					o = Add(dbx.DatabaseExtensions.to<int?>("addressleveltypeid", r),
					        dbx.DatabaseExtensions.to<string>("descriptor", r) ?? "");
				}

				o.Code = (dbx.DatabaseExtensions.to<string>("code", r) ?? "").Trim();
			});
			Sort();
			DoEndUpdate();
		}

		public override void Refresh() {
			base.Refresh();
			Load();
		}

		public override string AvailableFilterTypes() {
			return @"Status:Active,Inactive";
		}

		public override string AvailableTextFilterTypes() {
			return @"Name,Code";
		}

		public override model.DataList Filter(string type, string match) {
			var matchRegEx = MatchesRegex(match);
			var dl         = new AddressLevelTypes(null);

			foreach (AddressLevelType tp in List) {
				var found = false;

				if (type == @"Status") {
					if (match == "Active") {
						found = tp.Status == 0;
					}
					else if (match == "Inactive") {
						found = tp.Status != 0;
					}
				}
				else if (type == @"Code") {
					found = matchRegEx.IsMatch(tp.Code.ToLower());
				}
				else if (type == @"Name") {
					found = matchRegEx.IsMatch(tp.Name.ToLower());
				}

				if (!found) {
					// This fallback applies to every filter type, including Status: for example,
					// match "fl" also keeps an item whose text is "Floor - FL".
					found = tp.ToString().ToLower().StartsWith(match.ToLower());
				}

				if (found) {
					dl.List.Add(tp);
					dl.IdHash.Add(tp.Id, tp);
				}
			}

			return dl;
		}

		public override string[] ColumnNames(int columnMode) {
			return new[] { "Name", "Code" };
		}

		public override int[] ColumnWidths(int columnMode) {
			return new [] {300, 100 };
		}
	}
}
