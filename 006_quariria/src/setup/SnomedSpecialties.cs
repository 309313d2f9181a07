/*
 * Holds the SNOMED specialty reference list, read with a direct select from
 * dbo.r_SNOMEDSpecialties into SnomedSpecialty items keyed by specialtyId. Unlike the other setup
 * lists, All reloads on every access, not only when expired, so each caller sees the table's
 * current rows. Filter combines a status or regex name test with a case-insensitive substring
 * fallback. The list hides the New button and offers only a view of the table.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using lanvevel;
using quariria;
using quariria.datahandlers;
using quariria.helpers;
using quariria.model;
using quariria.viewhandlers;
using quariria.viewinterfaces;
using static quariria.viewinterfaces.Statics;
using quariria.views;

namespace quariria.setup
{
	public class SnomedSpecialities : DataList
	{
		private static SnomedSpecialities _all = null;
		public static SnomedSpecialities All
		{
			get
			{
				if (_all == null)
				{
					_all = new SnomedSpecialities(null);
					_all.Load();
				}
				else _all.Load();
				return _all;
			}
		}

		public SnomedSpecialities(DataItem owner): base(owner)
		{
			
		}
		
		public override void Refresh()
		{
			base.Refresh();
			
			this.Load();
		}

		public void Load()
		{
			LastLoaded = DateTime.Now;

			DoBeginUpdate();
			
			DatabaseExtensions.Select(@"select [specialtyId], [name], [code], [status] from dbo.r_SNOMEDSpecialties", r =>
			{
				// Existing items are updated in place; new ids are added with an empty name that
				// the next line fills.
				SnomedSpecialty u = (SnomedSpecialty) FindById(r.to<int>("specialtyId"));
				if ( u == null )
					u = (SnomedSpecialty) Add(r.to<int>("specialtyId"), "");
				u.Name = r.to<string>("name");
				u.Code = r.to<long>("code");
				u.Status = r.to<byte>("status");
				// Cleared after every setter has run, so values read from the table leave the item
				// not dirty.
				u.Dirty = false;
				
			}, false);
			Sort();
			SelectedIndex = 0;
			DoEndUpdate();
		}

		public SnomedSpecialty Add(int? id, string name)
		{
			return Add<SnomedSpecialty>(id, name);
		}

		public SnomedSpecialty FindById(int? id)
		{
			return FindById<SnomedSpecialty>(id);
		}

		public SnomedSpecialty FindByName(string name)
		{
			return FindByName<SnomedSpecialty>(name);
		}

		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive;";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Name";
		}

		public override DataList Filter(string type, string match)
		{
			Regex r = MatchesRegex(match);
			
			SnomedSpecialities newlist = new SnomedSpecialities(null);
			foreach (SnomedSpecialty st in List)
			{
				bool matched = false;
				if (type == "Status")
				{
					// Besides Active and Inactive, a Status match of "All" keeps every item.
					if (match == "Active") 
						matched = st.Status == StatusValue.NORMAL;
					else if (match == "Inactive") 
						matched = st.Status != StatusValue.NORMAL;
					else if (match == "All")
						matched = true;
				}
				else if (type == "Name")
				{
					matched = r.IsMatch(st.Name);
				}
				// The fallback runs for every filter type. For example, match "card" keeps an item
				// whose ToString text contains "CARD" in any case, even when the status or name
				// test failed.
				if (!matched)
				{
					matched = st.ToString().ToUpper().Contains(match.ToUpper());
				}
				
				if (matched)
				{
					newlist.List.Add(st);
					newlist.IdHash.Add(st.Id, st);
				}
			}
			return newlist;
		}
		
		public override string[] ColumnNames(int columnMode)
		{
			return new string[] {"Name", "Code"};
		}
		public override int[] ColumnWidths(int columnMode)
		{
			return new int[] {140, 60};
		}
		public override bool DisplayNewButton()
		{
			return false;
		}
	}

	public class SnomedSpecialty : DataItem
	{
		/// <summary>
		/// Shown as the second column by ToStringArray.
		/// </summary>
		public long Code { get; set; }
		public int SpecialtyId { get; set; }
		
		public override string[] ToStringArray(int columnMode)
		{
			return new string[] {_name, Code.ToString()};
		}
	}
}
