/*
 * Maintains the town list from dbo.u_town and writes new or changed towns back to the same table,
 * with each town linked to a Country from Countries.All. All loads lazily and reloads when
 * expired; Load merges rows by townid and trims every text column. Several finders match towns in
 * memory by name, city, state and postcode, and Town formats itself as "name, city" for display. A
 * static table maps Australian state abbreviations to two-digit codes.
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
	public class Towns : DataList
	{
		private static Towns _all = null;
		public static Towns All
		{
			get
			{
				if (_all == null)
				{
					_all = new Towns(null);
					_all.Load();
				}
				else if (_all.Expired) _all.Load();
				return _all;
			}
		}

		/// <summary>
		/// Shared by every Towns instance and filled by the first constructor call that finds it
		/// empty; later constructions leave it as is. Example: AusSTDCodes["VIC"] gives "03".
		/// </summary>
		public static Dictionary<string,string> AusSTDCodes = new Dictionary<string, string>();
		
		public Towns(DataItem owner): base(owner)
		{
			if (AusSTDCodes.Count == 0)
			{
				AusSTDCodes.Add("NSW", "02");
				AusSTDCodes.Add("ACT", "02");
				AusSTDCodes.Add("VIC", "03");
				AusSTDCodes.Add("TAS", "03");
				AusSTDCodes.Add("QLD", "07");
				AusSTDCodes.Add("SA", "08");
				AusSTDCodes.Add("WA", "08");
				AusSTDCodes.Add("NT", "08");
			}

			AddOnFly = AddOnFlySelector.Get("town");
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
		        [townid], [name], [city], [state], [postcode], [std],
		        [region], [country], [fk_country_countryid], [popularity],
		        [status], [modifier]
	        from  
		        dbo.u_town
            ", "", r =>
			{
				// Rows are merged by townid: new items are created with the row's name, and
				// existing ones are updated in place.
				Town u = FindById(r.to<int?>("townid"));
				if ( u == null )
				{
					u = Add(r.to<int?>("townid"), r.to<string>("name")  ?? "");
					u.Dirty = false;
				}
                // Every text column is null-coalesced to "" and trimmed, so the finders and
                // ToString can call Trim and ToUpper without null checks.
                u.Name = (r.to<string>("name") ?? "").Trim();
                u.City = (r.to<string>("city") ?? "").Trim();
                u.State = (r.to<string>("state") ?? "").Trim();
                u.Postcode = (r.to<string>("postcode") ?? "").Trim();
                u.Std = (r.to<string>("std") ?? "").Trim();
                u.Popularity = r.to<int>("popularity");
                u.Status = r.to<byte>("status");
                u.Region = (r.to<string>("region") ?? "").Trim();
				// If FindById yields null here, the Country getter later falls back to the
				// current-country property when read.
				u.Country = Countries.All.FindById(r.to<int?>("fk_country_countryid"));
                u.Dirty = false;
				
			});
			Sort();
			DoEndUpdate();
		}

		public Town Add(int? id, string name)
		{
			Town item = Add<Town>(id, name);
			return item;
		}
		/// <summary>
		/// A successful dialog reloads the towns and returns the dialog key parsed as the new id; a
		/// non-numeric key throws.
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
		public Town FindById(int? id)
		{
			return FindById<Town>(id);
		}

		/// <summary>
		/// Name and city are trimmed and compared case-insensitively. Returns the first matching
		/// town in list order, or null if none matches.
		/// </summary>
		public Town FindByNameCity(string name, string city)
		{
			return (Town) _list.Find(
				item => 
				{
					Town item2 = (Town) item;
					return (item2.Name.ToUpper().Trim() == name.ToUpper().Trim() && item2.City.ToUpper().Trim() == city.ToUpper().Trim());
				});
		}

		/// <summary>
		/// Postcode is compared case-insensitively but not trimmed, so an argument of " 2000" does
		/// not match a stored "2000"; stored postcodes are already trimmed by Load.
		/// </summary>
		public Town FindByNameCityPostCode(string name, string city, string postcode)
		{
			return (Town)_list.Find(
				item =>
				{
					Town item2 = (Town)item;
					return (item2.Name.ToUpper().Trim() == name.ToUpper().Trim() && item2.City.ToUpper().Trim() == city.ToUpper().Trim() && item2.Postcode.ToUpper() == postcode.ToUpper());
				});
		}

		/// <summary>
		/// Adds a state test, also untrimmed and case-insensitive, so state "nsw" matches a stored
		/// "NSW".
		/// </summary>
		public Town FindByNameCityStatePostCode(string name, string city, string state, string postcode)
		{
			return (Town)_list.Find(
				item =>
				{
					Town item2 = (Town)item;
					return (item2.Name.ToUpper().Trim() == name.ToUpper().Trim() && item2.City.ToUpper().Trim() == city.ToUpper().Trim() && item2.State.ToUpper() == state.ToUpper() && item2.Postcode.ToUpper() == postcode.ToUpper());
				});
		}

		public override string AvailableFilterTypes()
		{
			return "Status:Active;";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Name,PostCode";
		}

		public override DataList Filter(string type, string match)
		{
			Regex r = MatchesRegex(match);
			
			Towns newlist = new Towns(null);
			foreach (Town t in List)
			{
				bool matched = false;
				if (type == "Status")
				{
					// Only Active is handled for Status; other match values keep nothing.
					if (match == "Active") 
						matched = t.Status == StatusValue.NORMAL;
				}
				else if (type == "Name")
				{
					// Name filtering tests the combined name and city text from ToString, so a
					// pattern that matches the city also keeps the town.
					matched = r.IsMatch(t.ToString());
				}
				else if (type == "PostCode")
				{
					matched = r.IsMatch(t.Postcode);
				}
				
				if (matched)
				{
					newlist.List.Add(t);
				}
			}
			return newlist;
		}

		public override float[] GetTabStops()
		{
			float[] stops = {110, 40, 50};
			return stops;
		}

		public override string[] ColumnNames(int columnMode)
		{
			if (columnMode == 2)
				return new string[] {"Name", "State", "PostCode", "Country"};
			else
				return new string[] {"Name", "PostCode", "Country"};
		}
		public override int[] ColumnWidths(int columnMode)
		{
			if (columnMode == 2)
				return new int[] {200, 55, 55, 90};
			else
				return new int[] {240, 60, 100};
		}
	}

	public class Town : DataItem
	{
		private string _city = "";
		public string City
		{
			get { return _city; }
			set 
			{
				if (value == _city) return;
				
				_city = value;			
			}
		}

		private string _std = "";
		public string Std
		{
			get { return _std; }
			set 
			{
				if (value == _std)
					return;

				_std = value;			
			}
		}

		private string _region = "";
		public string Region
		{
			get { return _region; }
			set 
			{
				if (value == _region)
					return;

				_region = value;			
			}
		}

		private string _postcode = "";
		public string Postcode
		{
			get { return _postcode; }
			set 
			{
				if (value == _postcode) return;
				
				_postcode = value;			
			}
		}

		private string _state = "";
		public string State
		{
			get { return _state; }
			set 
			{
				if (value == _state) return;
				
				_state = value;			
			}
		}

		private int _popularity = 0;
		public int Popularity
		{
			get { return _popularity; }
			set 
			{
				if (value == _popularity) return;
				
				_popularity = value;			
			}
		}

		private Country _country =  null;
		public Country Country
		{
			get 
			{
				// A town without a country reports the country whose abbreviation is the
				// {CURRENTCOUNTRY} property. The result is stored in _country, so later reads skip
				// the lookup while it is non-null.
				if (_country == null)
					_country = Countries.All.FindByAbbr(Property.Get("{CURRENTCOUNTRY}"));
				return _country;
			}
			set 
			{
				if (value == _country) return;
				
				_country = value;			
			}
		}

        /// <summary>
        /// A missing or non-positive id marks the town as new. It is inserted with status 0 and a
        /// created timestamp, and the value returned by scope_identity is stored in _id.
        /// </summary>
        public override void Save()
        {
            if (!_id.HasValue || _id < 1)
            {
                DatabaseExtensions.with(@"
	                insert into dbo.u_town
                    (
		                [name], [city], [postcode], [std], [region],
		                [state], [fk_country_countryid], [created], [status], [creator]
	                )
                    values
                    (
		                @name, @city, @postcode, @std, @region,
		                @state, @fk_country_countryid, getdate(), 0, @username
	                )
	                select scope_identity()
                ", @"
	                    @name varchar(max), @city varchar(max), @postcode varchar(max), @std varchar(max), @region varchar(max),
	                    @state varchar(max), @fk_country_countryid int, @username varchar(max)                
                    ", r => _id = Convert.ToInt32(r.GetValue(0)), 
                    _name, _city, _postcode, _std, _region, _state, _country, DatabaseConnector.UserName);

                // The owning list rebuilds its id lookup, because this item's id has just changed
                // to the inserted value.
                if (DataList != null)
                    DataList.RefreshHash();
            }
            else
            {
                // The update writes the name column too, so a rename of an existing town is
                // saved.
                DatabaseExtensions.with(@"
                    update u_town set
                        [name] = @name, [city] = @city, [std] = @std, [region] = @region, [postcode] = @postcode, [state] = @state,
                        [fk_country_countryid] = @countryid, [updated] = getdate(), [modifier] = @username 
                    where
                        [townid] = @townid
                ", @"
                        @name varchar(max), @city varchar(max), @std varchar(max), @region varchar(max), @postcode varchar(max), @state varchar(max),
                        @countryid int, @username varchar(max), @townid int
                    ", _name, _city, _std, _region, _postcode, _state, _country, DatabaseConnector.UserName, _id);
            }
        }

        public override string ToString()
		{
			// The comma appears only when both parts are non-empty: "Northside" and "Eastcity"
			// give "Northside, Eastcity", while an empty city gives "Northside".
			return _name + (_name != "" && _city != "" ? ", " : "") + _city;
		}
		public override string ToTabbedString()
		{
			string str = _name + (_name != "" && _city != "" ? ", " : "") + _city;
            // The layout follows the {CURRENTCOUNTRY} property, not this town's Country: for AU it
            // is name, state, postcode; otherwise it is name, postcode.
            if (Property.Get("{CURRENTCOUNTRY}") == "AU")
                return str.Trim() + "\t" + _state.Trim() + "\t" + _postcode.Trim();
            else
                return str.Trim() + "\t" + _postcode.Trim();
        }

        /// <summary>
        /// Mode 2 adds the State value to match the four headers from Towns.ColumnNames. A null
        /// _country gives an empty last column, because the field is read without the getter's
        /// fallback.
        /// </summary>
        public override string[] ToStringArray(int columnMode)
		{
			string str = _name + (_name != "" && _city != "" ? ", " : "") + _city;
			if (columnMode == 2) 
				return new string[] { str, _state, _postcode, (_country != null ? _country.ToString() : "") };
			else
				return new string[] {str, _postcode, (_country != null ? _country.ToString() : "")};
		}
	}
}
