/*
 * Keeps the list of personal titles read from dbo.u_title, shared through a lazily loaded All
 * instance that reloads when expired. Each loaded Title gets a Code derived from its name by
 * getCode, plus its sex and status. Titles can be added from a lookup through the add-on-fly
 * dialog, after which the list is reloaded and the new id returned. Filter combines status and
 * name tests with a case-sensitive prefix fallback.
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
	public class Titles : DataList
	{
		private static Titles _all = null;
		public static Titles All
		{
			get
			{
				if (_all == null)
				{
					_all = new Titles(null);
					_all.Load();
				}
				else if (_all.Expired) _all.Load();
				return _all;
			}
		}

		public Titles(DataItem owner): base(owner)
		{
			AddOnFly = AddOnFlySelector.Get("title");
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
			
			DatabaseExtensions.with("select * from dbo.u_title", "", r =>
			{
				// Rows are merged by titleid. The name is set again even for existing items, so
				// renames in the table show up.
				Title u = (Title) FindById(r.to<int>("titleid"));
				if ( u == null )
					u = (Title) Add(r.to<int>("titleid"), r.to<string>("name"));
                u.Name = r.to<string>("name");
				// Code is computed from the stored name, not read from a column.
				u.Code = u.getCode(u.Name);
				u.Sex = r.to<string>("sex");
				u.Status = r.to<byte>("status");
				u.Dirty = false;
				
			} );
			Sort();
			SelectedIndex = 0;
			DoEndUpdate();
		}

		public Title Add(int? id, string name)
		{
			return Add<Title>(id, name);
		}
		/// <summary>
		/// After a successful dialog, reloads the list so the new title can be found, then parses
		/// the dialog key as its id; a non-numeric key throws.
		/// </summary>
		public override int? ShowAddOnFly(string text) 
		{
			if (AddOnFly.Show(text, ""))
			{
				Refresh();
				return Int32.Parse(AddOnFly.Key());
			}
			return null;
		}
		public Title FindById(int? id)
		{
			return FindById<Title>(id);
		}

		public Title FindByName(string name)
		{
			return FindByName<Title>(name);
		}

		public Title FindByItem(Title t)
		{
			return FindByItem<Title>(t);
		}


		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Name";
		}

		public override DataList Filter(string type, string match)
		{
			Regex r = MatchesRegex(match);
			
			Titles newlist = new Titles(null);
			foreach (Title su in List)
			{
				bool matched = false;
				if (type == "Status")
				{
					if (match == "Active") 
						matched = su.Status == StatusValue.NORMAL;
					else if (match == "Inactive") 
						matched = su.Status != StatusValue.NORMAL;
					else if (match == "All") 
						matched = true;
				}
				else if (type == "Name")
				{
					matched = r.IsMatch(su.Name);
				}
				// The prefix fallback applies to every filter type and is case-sensitive: it keeps
				// any title whose ToString text starts with match.
				if (!matched)
				{
					matched = su.ToString().StartsWith(match);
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

	public class Title : DataItem
	{
		private string _sex;
		public string Sex
		{
			get { return _sex; }
			set 
			{
				if (value == _sex) return;
				
				_sex = value;
				// Unlike Code, a change of Sex raises DoDataChanged.
				DoDataChanged();
			}
		}

		private string _code;
		public string Code
		{
			get { return _code; }
			set 
			{
				if (value == _code) return;
				
				_code = value;			
			}
		}

		public override string[] ToStringArray(int columnMode)
		{
			return new string[] {_name};
		}

		/// <summary>
		/// Maps an upper-case title name to its display form; for example, "DR" gives "Doctor". Any
		/// other input, including "Dr" or "PROF", falls to the default and gives "Mr".
		/// </summary>
		public string getCode(string Code)
		{
			string codename = "";
			switch (Code)
			{
				case "DR":
					codename = "Doctor";
					break;
				case "MASTER":
					codename = "Master";
					break;
				case "LADY":
					codename = "Lady";
					break;
				case "SIR":
					codename = "Sir";
					break;
				case "MISS":
					codename = "Miss";
					break;
				case "MR":
					codename = "Mr";
					break;
				case "MRS":
					codename = "Mrs";
					break;
				case "MS":
					codename = "Ms";
					break;
				default:
					codename = "Mr";
					break;
			}
			return codename;
		}
	}
}
