/*
 * Maintains the street list, with each street tied to a Town taken from Towns.All, so loading
 * streets also loads the town list when it has not been loaded yet. Load merges rows from
 * dbo.u_street by streetid, and Sort orders them by name and then town. The lookup and filter
 * methods work over that in-memory list. ImportStreetsFromStrings takes comma-separated address
 * lines and passes each one to AddressChecking, which finds or creates the town and the street in
 * it. Street formats itself for lists and tab-separated text, using an Australian layout that adds
 * the state.
 */
using System;
using System.Collections.Generic;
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
	public class Streets : DataList
	{
		private static Streets _all = null;
		public static Streets All
		{
			get
			{
				if (_all == null)
				{
					_all = new Streets(null);
					_all.Load();
				}
				else if (_all.Expired) _all.Load();
				return _all;
			}
		}

		public Streets(DataItem owner): base(owner)
		{
			AddOnFly = AddOnFlySelector.Get("street");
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
			
			DatabaseExtensions.with(@"
	            select   
		            [streetid],  
		            [name],
		            [numbers],
		            [fk_town_townid],
		            [status],
		            [modifier]
	            from  
		            dbo.u_street
            ", "", r =>
			{
				Street u = FindById(r.to<int?>("streetid"));
				if ( u == null )
				{
					u = Add(r.to<int?>("streetid"), r.to<string>("name") ?? "");
					u.Dirty = false;
				}
                // Null name and numbers columns become empty strings, so later trimming and
                // comparisons never meet null.
                u.Name = r.to<string>("name") ?? "";
                u.Numbers = r.to<string>("numbers") ?? "";
                u.Status = r.to<byte>("status");
				// Resolves the town through Towns.All, which loads the town list on first use or
				// when it has expired.
				u.Town = Towns.All.FindById(r.to<int?>("fk_town_townid"));
                u.Dirty = false;
				
			});
            Sort();
            DoEndUpdate();
        }

		public Street Add(int? id, string name)
		{
			Street item = Add<Street>(id, name);
			return item;
		}
		/// <summary>
		/// When Show returns true, the list is reloaded so the new street is present, and the
		/// dialog's key is parsed as the new id. A non-numeric key makes Int32.Parse throw. Returns
		/// null when Show returns false.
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
		public Street FindById(int? id)
		{
			return FindById<Street>(id);
		}
		/// <summary>
		/// Compares names trimmed and case-insensitively. A street without a town matches only when
		/// townId is null, so "High St" with no town and "High St" in town 5 are distinct.
		/// </summary>
		public Street FindByNameAndTownId(string name, int? townId)
		{
			return (Street) _list.Find(
				item => 
				{
					Street item2 = (Street) item;
					if (item2.Town == null)
						return ((item2.Name.ToUpper().Trim() == name.ToUpper().Trim()) && townId == null);
					return 
					(
						(item2.Name.ToUpper().Trim() == name.ToUpper().Trim()) 
							&& item2.Town != null 
								&& item2.Town.Id == townId
					);
				});
		}
		public override string AvailableFilterTypes()
		{
			return "Status:Active;";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Name";
		}

		public override DataList Filter(string type, string match)
		{
			Regex r = MatchesRegex(match);
			
			Streets newlist = new Streets(null);
			foreach (Street s in List)
			{
				bool matched = false;
				if (type == "Status")
				{
					// Only Active is handled for Status; any other match value returns an empty
					// list.
					if (match == "Active") 
						matched = s.Status == StatusValue.NORMAL;
				}
				else if (type == "Name")
				{
					matched = r.IsMatch(s.Name);
				}
				
				if (matched)
				{
					newlist.List.Add(s);
				}
			}
			return newlist;
		}

        /// <summary>
        /// Orders by name. For equal names, a street without a town sorts first; otherwise the
        /// towns compare by their ToString text. Example: two "High St" entries in "Eastside" and
        /// "Northside" sort with Eastside first.
        /// </summary>
        public override void Sort()
        {
            _list.Sort(
                (x, y) =>
                {
                    Street u = (Street)x;
                    Street y1 = (Street)y;
                    if (u.Name == y1.Name)
                    {
                        if (u.Town == null)
                        {
                            if (y1.Town == null)
                                return 0;
                            else
                                return -1;
                        }
                        else
                        {
                            if (y1.Town == null)
                                return 1;
                            else
                                return u.Town.ToString().CompareTo(y1.Town.ToString());
                        }
                    }
                    else
                        return u.Name.CompareTo(y1.Name);
                }
           );
            // Notifies listeners once the reordering is done.
            DoDataChanged();
        }

		public override float[] GetTabStops()
		{
			float[] stops = {100, 70, 70};
			return stops;
		}

		public override string[] ColumnNames(int columnMode)
		{
			if (columnMode == 2)
				return new string[] {"Name", "Suburb/City", "PostCode", "Country"};
			else
				return new string[] {"Name", "Suburb/City", "PostCode", "Country"};
		}
		public override int[] ColumnWidths(int columnMode)
		{
			if (columnMode == 2)
				return new int[] {125, 125, 70, 80};
			else
				return new int[] {125, 125, 70, 80};
		}

        /// <summary>
        /// Missing trailing fields become empty strings, so "High St,Northside" yields an empty
        /// postcode, state, area and country. Progress is shown for the whole run, and the number
        /// of processed lines is reported at the end.
        /// </summary>
        public void ImportStreetsFromStrings(string[] lines)
        {
            // street,suburb/town,postcode,state,area,country
            ProgressBar.Show("Importing Streets");
            int updated = 0;
            foreach (string line in lines)
            {
                ProgressBar.Show("Importing Streets");
                string[] fields = line.Split(',');
                int max = fields.Length;
                string streetName = (max > 0 ? fields[0] : "");
                string townName = (max > 1 ? fields[1] : "");
                string townPostCode = (max > 2 ? fields[2] : "");
                string townState = (max > 3 ? fields[3] : "");
                string townArea = (max > 4 ? fields[4] : "");
                string countryAbbrev = (max > 5 ? fields[5] : "");
                
                int? townId = null;
                // Skips a header row (first field "street" or second field "suburb", in any case).
                // Also skips rows whose street, town and postcode are all empty, unless the area
                // field has a value.
                if (streetName.ToLower() != "street" && townName.ToLower() != "suburb" && (!(streetName == "" && townName == "" && townPostCode == "") || townArea != ""))
                {
                    // An empty country field falls back to the {CURRENTCOUNTRY} property.
                    if (countryAbbrev == "")  countryAbbrev = Property.Get("{CURRENTCOUNTRY}");
                    // The town is found or created first so that its id can be passed to the
                    // street check; updated counts every line that reaches these calls.
                    townId = AddressChecking.CheckTown(townName.Trim(), townArea.Trim(), townState.Trim(), townPostCode.Trim(), countryAbbrev);
                    AddressChecking.CheckStreetInTown(streetName.Trim(), townId);
                    updated++;
                }
            }
            ProgressBar.Stop();
            Dialog.OK(updated + " record(s) updated.", "Import Address");
        }
    }

	public class Street : DataItem
	{
		private Town _town = null;
		public Town Town
		{
			get { return _town; }
			set 
			{
				if (value == _town) return;
				
				_town = value;			
			}
		}

		private string _numbers = "";
		public string Numbers
		{
			get { return _numbers; }
			set 
			{
				if (value == _numbers) return;
				
				_numbers = value;			
			}
		}

		public override string ToString()
		{
			return _name.ToString();
		}
		/// <summary>
		/// When the town's country abbreviation is AU, the state is written before the postcode in
		/// the last field. A street without a town gives just its name.
		/// </summary>
		public override string ToTabbedString()
		{
			if (_town != null)
			{
				if (_town.Country != null && _town.Country.Abbrev == "AU")
					return _name.ToString() + "\t" + _town.Name.Trim() + "\t" + _town.State.Trim() + " " + _town.Postcode.Trim();
				else
                    return _name.ToString() + "\t" + _town.Name.Trim() + "\t" + _town.Postcode.Trim();
            }
			else
				return _name.ToString();
		}

        /// <summary>
        /// Mode 2 shows state and postcode as "NSW, 2000", or just the postcode when the state is
        /// empty; other modes show the postcode alone. A street without a town yields a
        /// single-element array.
        /// </summary>
        public override string[] ToStringArray(int columnMode)
		{
			if (columnMode == 2) 
			{
                if (_town != null)
                    return new string[] { _name.ToString(), _town.ToString(), (_town.State.Trim() != "" ? _town.State.Trim()+", "+_town.Postcode.Trim() : _town.Postcode.Trim()), (_town.Country != null ?_town.Country.ToString() : "") };
                else
                    return new string[] { Name.ToString() };
            }
			else
			{
				if (_town != null)
					return new string[] {_name.ToString(), _town.ToString(), _town.Postcode.Trim(), (_town.Country != null ?_town.Country.ToString() : "")};
				else
					return new string[] {Name.ToString()};
			}
		}
	}
}
