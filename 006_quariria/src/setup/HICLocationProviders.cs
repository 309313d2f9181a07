/*
 * Builds a list of active providers linked to one HIC location, either directly or through their
 * payee provider, drawn from Providers.All. A shared static instance is created lazily by All and
 * reloaded once it has expired, while SetHiclocId replaces it with a freshly loaded instance for
 * the given location. Filter builds a new list for the same location from the current entries,
 * selecting by status or by a text match. The table methods supply two text columns and per-row
 * colours.
 */
using System;
using System.Text.RegularExpressions;
using static quariria.viewinterfaces.Statics;
using quariria.model;

namespace quariria.setup
{
	public class HICLocationProviders : DataList
	{
		
		// Filter criterea
		private int? _hiclocId = null;
		public static void SetHiclocId(int? hiclocId) {
			// Replacing the shared instance here means later reads of All return this location's
			// providers until it is replaced again.
			_all = new HICLocationProviders(null, hiclocId);
			_all.Load();
		}
		
		private static HICLocationProviders _all;
		public static HICLocationProviders All {
			get {
				if (_all == null) {
					_all = new HICLocationProviders(null, null);
					_all.Load();
				}
				else if (_all.Expired) {
					// An expired list is reloaded in place, so callers holding the instance see
					// the new contents.
					_all.Load();
				}
				return _all;
			}
		}
		
		// Constructors
		public HICLocationProviders(DataItem owner, int? hiclocId) : base(owner) {
			_hiclocId = hiclocId;
			AddOnFly = AddOnFlySelector.Get("provider");
		}
		
		// Marks data as needing to be refreshed
		public override void Refresh() {
			base.Refresh();
			Load();
		}
		
		// Load database data
		public void Load() {
			LastLoaded = System.DateTime.Now;
			DoBeginUpdate();
			// Load rebuilds from scratch, so entries from an earlier load are cleared first.
			this.Clear();
			foreach (Provider provider in Providers.All) {
				// Only status 0 providers are loaded, so on a list filled by Load the "Inactive"
				// filter finds nothing.
				if (provider.Status == 0) {
					if ((provider.HICLocationId == _hiclocId) || 
					     ((provider.HICPayeeProvider != null) && (provider.HICPayeeProvider.HICLocationId == _hiclocId))
					    ) {
						List.Add(provider);
						IdHash.Add(provider.Id, provider);
					}
				}
			}
			DoEndUpdate();
		}
		
		public override int? ShowAddOnFly(string text) {
			if (!AddOnFly.Show(text, ""))
				return null;
			// Reloading first makes the provider just added findable by the name key the dialog
			// returns.
			Refresh();
			Provider item = this.FindByName<Provider>(AddOnFly.Key());
			return (item == null) ? null : (int?)item.Id;
		}
		
		public Provider FindById(int? id) {
			return this.FindById<Provider>(id);
		}

		public Provider FindByName(string name) {
			return this.FindByName<Provider>(name);

		}

		
		// Filter methods
		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive";
		}
		
		public override string AvailableTextFilterTypes()
		{
			return "Name,Description";
		}
		
		public override DataList Filter(string type, string match)
		{
			Regex regex = MatchesRegex(match);
			HICLocationProviders l = new HICLocationProviders(null, _hiclocId);
			foreach (Provider provider in List)
			{
				bool add = false;
				switch (type)
				{
					case "Status":
						switch (match)
						{
							case "Active":
								add = (provider.Status == 0);
								break;
							case "Inactive":
								add = (provider.Status == 1);
								break;
							case "All":
								// "All" keeps status 0 and 1.
								add = (provider.Status < 2);
								break;
						}
						break;
					case "Name":
						// A name can also match on its start or on a later word once commas are
						// removed: "Smith, John" becomes "SMITH JOHN", and the match "jo" succeeds
						// through " JO".
						add = regex.IsMatch(provider.Name.Trim().ToUpper()) ||
							provider.Name.Replace(",", "").Trim().ToUpper().StartsWith(match.ToUpper()) ||
							provider.Name.Replace(",", "").Trim().ToUpper().Contains(" "+match.ToUpper());
						break;
					case "Description":
						add = regex.IsMatch(provider.Description.ToUpper()) ||
							provider.Description.ToUpper().Contains(match.ToUpper());
						break;
				}
				if (add)
				{
					l.List.Add(provider);
					l.IdHash.Add(provider.Id, provider);
				}
			}
			return l;
		}
		
		// 'Table' header methods
		
		public override string[] ColumnNames(int columnMode) { return new string[] {"Name","Description"}; }
		public override int[] ColumnWidths(int columnMode) { return new int[] { 140, 260}; }
		public override ColumnType[] ColumnTypes(int columnMode) { return new ColumnType[] { ColumnType.Text, ColumnType.Text }; }
		
		// 'Table' contents methods
		public override Colour GetBackColour(int i, int j) { int colour = ((Provider)List[j]).BackColor; return (colour >= 0) ? SystemColours.Window : Colour.FromArgb(colour); }
		/// <summary>
		/// As with the back colour, a negative stored value is used as an ARGB colour, and zero or
		/// more falls back to the system colour. The row comes from j, and i is not used.
		/// </summary>
		public override Colour GetForeColour(int i, int j) { int colour = ((Provider)List[j]).ForeColor; return (colour >= 0) ? SystemColours.WindowText : Colour.FromArgb(colour); }

	}

}
