/*
 * Keeps an in-memory list of security groups read from the database and shares it through a lazily
 * loaded All instance. Load merges each result row into the list by id, so existing SecGroup
 * objects are updated in place rather than replaced. It then drops items marked deleted, sorts the
 * list and selects the first entry. Filter builds a separate, unowned list for the view layer, and
 * the column methods describe a single Name column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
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
	public class SecGroups : DataList
	{
		private static SecGroups _all = null;
		/// <summary>
		/// Created and loaded on first access; later accesses reload only when the list reports
		/// Expired.
		/// </summary>
		public static SecGroups All
		{
			get
			{
				if (_all == null)
				{
					_all = new SecGroups(null);
					_all.Load();
				}
				else if (_all.Expired) _all.Load();
				return _all;
			}
		}

		public SecGroups(DataItem owner): base(owner)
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
			
			DatabaseExtensions.with("securitygroupselect", "", r =>
			{
				// A row whose id is already present reuses that item; only unseen ids are added,
				// using the row's name.
				SecGroup u = (SecGroup) FindById(r.to<int>("secgroupid"));
				if ( u == null )
					u = (SecGroup) Add(r.to<int>("secgroupid"), r.to<string>("name"));
				u.Notes = r.to<string>("notes");
				u.Preset = r.to<byte>("preset");
			});

			// Walks backwards so that removing an item does not shift the indexes still to be
			// visited.
			for (int i = List.Count - 1; i >= 0; i--)
			{
				SecGroup su = (SecGroup) List[i];
				if (su.Status == StatusValue.DELETED)
					 List.Remove(su);
			}
			Sort();
			// Leaves the first sorted group selected after every load.
			SelectedIndex = 0;
			DoEndUpdate();
		}

		public SecGroup Add(int? id, string name)
		{
			return Add<SecGroup>(id, name);
		}

		public SecGroup FindById(int? id)
		{
			return FindById<SecGroup>(id);
		}

		public SecGroup FindByName(string name)
		{
			return FindByName<SecGroup>(name);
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
			
			SecGroups newlist = new SecGroups(null);
			foreach (SecGroup su in List)
			{
				bool matched = false;
				// Inactive means any status other than NORMAL; an unknown status match leaves
				// every item unmatched.
				if (type == "Status")
				{
					if (match == "Active") 
						matched = su.Status == StatusValue.NORMAL;
					else if (match == "Inactive") 
						matched = su.Status != StatusValue.NORMAL;
				}
				else if (type == "Name")
				{
					matched = r.IsMatch(su.Name);
				}
				
				if (matched)
				{
					newlist.List.Add(su);
					newlist.IdHash.Add(su.Id, su);
				}
			}
			return newlist;
		}
		
		public override string[] ColumnNames(int columnMode)
		{
			return new string[] {"Name"};
		}
		public override int[] ColumnWidths(int columnMode)
		{
			return new int[] {400};
		}
	}

	public class SecGroup : DataItem
	{
		private string _notes = "";
		public string Notes
		{
			get { return _notes; }
			set 
			{
				if (value == _notes) return;
				
				_notes = value;			
			}
		}

		private byte _preset = 0;
		public byte Preset
		{
			get { return _preset; }
			set 
			{
				if (value == _preset) return;
				
				_preset = value;			
			}
		}
		
		public override string[] ToStringArray(int columnMode)
		{
			return new string[] {_name};
		}
		public override string ToString()
		{
			return _name;
		}
	}
}
