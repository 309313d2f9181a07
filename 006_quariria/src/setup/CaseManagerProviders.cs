namespace quariria.setup
{
	using System;
	using System.Collections.Generic;
	using quariria.model;
	using static quariria.viewinterfaces.Statics;
	using static lanvevel.DatabaseExtensions;
	#if SERVER
	using hmctrl.Controls.Images;
	#else
	using quariria;
	using quariria.controls;
	using quariria.controls.Panel;
	using quariria.controls.TextBox;
	using quariria.controls.Images;
	using quariria.controls.Panel.RecordEvents;
	using quariria.report;
	using quariria.splwaxing;
	using quariria.viewinterfaces;
	using static quariria.common.PluginDef;
	#endif

	public class CaseManagerProviders : DataList
	{
		static CaseManagerProviders _all;
		public static CaseManagerProviders All
		{
			get
			{
				if (_all == null)
				{
					_all = new CaseManagerProviders(null);
					_all.Load();
				}
				else if (_all.Expired)
				{
					_all.Load();
				}
				return _all;
			}
		}

		public CaseManagerProviders(DataItem owner)
			: base(owner)
		{
			AddOnFly = AddOnFlySelector.Get("provider");
		}

		public override void Refresh()
		{
			base.Refresh();
			Load();
		}

		public void Load()
		{
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			Clear();
			foreach (Provider p in Providers.All)
			{
				if (p.ProviderType != null && p.ProviderType.Name.ToLower() == "case manager")
				{
					List.Add(p);
					IdHash.Add(p.Id, p);
				}
			}
			DoEndUpdate();
		}

		public override int? ShowAddOnFly(string text)
		{
			if (AddOnFly.Show(text, ""))
			{
				Refresh();
				var item = FindByName(AddOnFly.Key());
				if (item != null)
				{
					return item.Id;
				}
			}
			return null;
		}

		public Provider FindById(int? id)
		{
			return FindById<Provider>(id);
		}

		public Provider FindByName(string name)
		{
			return FindByName<Provider>(name);
		}
		#region "Tabular Information"


		/// <summary>
		/// AvailableFilterTypes
		/// </summary>
		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive";
		}

		/// <summary>
		/// AvailableTextFilterTypes
		/// </summary>
		public override string AvailableTextFilterTypes()
		{
			return "Name,Description";
		}

		/// <summary>
		/// Filter
		/// </summary>
		/// <param name="type"> type of filter selected</param>
		/// <param name="match">Matching text</param>
		public override DataList Filter(string type, string match)
		{
			var regExp = MatchesRegex(match);
			var newList = new CaseManagerProviders(null);
			foreach (Provider p in List)
			{
				bool found = false;
				switch (type)
				{
					case "Status":
						switch (match)
						{
							case "Active": found = p.Status == 0; break;
							case "Inactive": found = p.Status == 1; break;
							case "All": found = p.Status < 2; break;
						}
						break;
					case "Name":
						found = regExp.IsMatch(p.Name.Trim().ToUpper()) || p.Name.Replace(",", "").Trim().ToUpper().StartsWith(match.ToUpper()) || p.Name.Replace(",", "").Trim().ToUpper().Contains(" " + match.ToUpper());
						break;
					case "Description":
						found = regExp.IsMatch(p.Description.ToUpper()) || p.Description.ToUpper().Contains(match.ToUpper());
						break;
				}
				if (found)
				{
					newList.List.Add(p);
					newList.IdHash.Add(p.Id, p);
				}
			}
			return newList;
		}

		public override string[] ColumnNames(int columnMode)
		{
			return new string[] { "Name", "Description" };
		}
		public override int[] ColumnWidths(int columnMode)
		{
			return new int[] { 140, 260 };
		}
		public override ColumnType[] ColumnTypes(int columnMode)
		{
			return new ColumnType[2];
		}
		public override Colour GetBackColour(int i, int j)
		{
			int c = ((Provider)List[j]).BackColor;
			return c >= 0 ? SystemColours.Window : Colour.FromArgb(c);
		}
		public override Colour GetForeColour(int i, int j)
		{
			int c = ((Provider)List[j]).ForeColor;
			return c >= 0 ? SystemColours.WindowText : Colour.FromArgb(c);
		}
		#endregion
	}
}
