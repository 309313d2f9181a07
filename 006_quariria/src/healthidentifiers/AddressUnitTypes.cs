/*
 * Holds the address unit types read from dbo.r_addressunittype as one shared, sorted list. All
 * creates the list on first use and reloads it once it reports itself expired. Load merges rows
 * into the existing items by id. Filter returns a separate list of matching items. The Name and
 * Code columns it reports line up with each item's ToStringArray.
 */
using dbx = lanvevel;

namespace quariria.healthidentifiers {
	using System;

	public class AddressUnitTypes : quariria.model.DataList {
		private static AddressUnitTypes _all;

		public static AddressUnitTypes All {
			get {
				if (_all == null) {
					_all = new AddressUnitTypes(null);
					_all.Load();
				}
				else if (_all.Expired) {
					_all.Load();
				}

				return _all;
			}
		}

		public AddressUnitTypes(model.DataItem owner) : base(owner) { }

		public AddressUnitType Add(int? id, string name) {
			AddressUnitType o = base.Add<AddressUnitType>(id, name);
			return o;
		}

		public AddressUnitType FindById(int? id) {
			return base.FindById<AddressUnitType>(id);
		}

		public AddressUnitType FindByName(string name) {
			return base.FindByName<AddressUnitType>(name);
		}

		public AddressUnitType FindByCode(string code)
		{
			// Matches the trimmed code exactly and case-sensitively; returns null when nothing
			// matches and the first item when several do.
			return (AddressUnitType)_list.Find(d => ((AddressUnitType)d).Code == code);
		}

		public void Load() {
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			dbx.DatabaseExtensions.with(@"select * from dbo.r_addressunittype", "", r => {
				// An id already in the list keeps its existing item and name, and only Code is
				// overwritten; rows missing from the table are not dropped by Load.
				var o = FindById(dbx.DatabaseExtensions.to<int?>("addressunittypeid", r));

				if (o == null) {
					o = Add(dbx.DatabaseExtensions.to<int?>("addressunittypeid", r),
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
			var dl         = new AddressUnitTypes(null);

			foreach (AddressUnitType tp in List) {
				var found = false;

				// Status 0 counts as Active and any other value as Inactive; any other match text
				// leaves found false at this step.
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
