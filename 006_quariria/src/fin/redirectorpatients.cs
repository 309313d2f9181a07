/*
 * Loads and filters the patients linked to the current master record as active associates, and
 * keeps one shared list of them. All creates that list on first use and reloads it when it has
 * expired or when UDFProperty.CurrentMasterId() no longer matches the id used for its last load.
 * Load fills RedirectorPatient items from a join of associates and masters. Filter builds new
 * lists that hold those same item objects.
 */
using System;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using quariria.model;
using static quariria.viewinterfaces.Statics;
using quariria.setup;
using lanvevel;
using quariria.misc;

namespace quariria.fin
{
	public class RedirectorPatients : DataList
	{
        /// <summary>
        /// Shared instance behind All. It has no owner and is reloaded in place rather than
        /// replaced, so callers holding it see the reloaded items.
        /// </summary>
        private static RedirectorPatients _all;

		public static RedirectorPatients All
		{
			get
			{
				if (_all == null)
				{
					_all = new RedirectorPatients(null);
					_all.Load();
				}
				else
					if (_all.Expired || _all.MasterId != UDFProperty.CurrentMasterId())
				    {
						_all.Load();                    
                    }
				return _all;
                
            }
		}

        /// <summary>
        /// Master id captured at the start of the last Load; All compares it with the current one
        /// to decide whether to reload.
        /// </summary>
        public int? MasterId { get { return _masterId; } }
        private int? _masterId = null;

		public RedirectorPatients(DataItem owner) : base(owner)
		{}

		public override void Refresh()
		{
            base.Refresh();

            Load();
		}

		/// <summary>
		/// Reads only associate rows with status 0 whose linked master has type 'P', ordered by
		/// surname then first names. Clear runs first so a reload replaces the items rather than
		/// adding to them. The update bracket closes only after sorting and selecting the first
		/// item.
		/// </summary>
		public void Load()
		{
            _masterId = UDFProperty.CurrentMasterId();

			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			Clear();

            @"
                select
                    u_master.[masterid], u_master.[firstnames], u_master.[surname],
                    u_master.[status], u_master.[type], u_master.[actholder],
                    u_master.[bldgbox], u_master.[streetnum], u_master.[streetname],
                    u_master.[fk_town_townid]
                from 
                   dbo.u_associate
                   inner join dbo.u_master on (u_associate.[fk_master_associateid] = u_master.[masterid])
                where 
                    u_associate.[fk_master_masterid] = @id and
                    u_associate.[status] = 0 and
                    u_master.[type] = 'P'
                order by
                    u_master.[surname], u_master.[firstnames]
            "
            .with(
                "@id int",
                r =>
                {
                    // Name is first names, a space, then surname. Address joins building or box,
                    // street number and street name with single spaces.
                    var col = Add(r.to<int>("masterid"), r.to<string>("firstnames") + " " + r.to<string>("surname"));
                    col.Status = r.to<byte>("status");
                    col.Type = r.to<string>("type") ?? "";
                    col.IsAccountHolder = r.to<byte>("actholder") == 1;
                    col.Address = r.to<string>("bldgbox") + " " + r.to<string>("streetnum") + " " + r.to<string>("streetname");
                    col.Town = Towns.All.FindById(r.to<int?>("fk_town_townid"));
                    // Dirty is cleared after all the assignments above, so a freshly loaded item
                    // is not treated as edited.
                    col.Dirty = false;
                }, 
                _masterId
                );

            Sort();
			SelectedIndex = 0;
			DoEndUpdate();
		}

		public RedirectorPatient Add(int? id, string name)
		{
			RedirectorPatient col = Add<RedirectorPatient>(id, name);
			return col;
		}

		public RedirectorPatient FindById(int? id)
		{
			return FindById<RedirectorPatient>(id);
		}

		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Name,Address";
		}

		/// <summary>
		/// Filtered items are the same objects as in this list, added straight to the new list and
		/// its id hash. When the type test rejects an item, it is still kept if its ToString() text
		/// starts with the match. For example, a match of "(P)" keeps every item of type P, because
		/// ToString() begins with the type in brackets.
		/// </summary>
		public override DataList Filter(string type, string match)
		{
			Regex expr = MatchesRegex(match);

			RedirectorPatients filteredList = new RedirectorPatients(null);
			foreach (RedirectorPatient col in List)
			{
                bool addIt = false;

                if (type == "Status")
				{
					if (match == "Active")
						addIt = (col.Status == 0);
                    else
						if (match == "Inactive")
							addIt = (col.Status != 0);
				}
                else
					if (type == "Name")
						addIt = expr.IsMatch(col.Name);
                    else
				        if (type == "Address")
					        addIt = expr.IsMatch(col.Address ?? "");

                if (!addIt)
					addIt = col.ToString().StartsWith(match);
            
				if (addIt)
				{
					filteredList.List.Add(col);
					filteredList.IdHash.Add(col.Id, col);
                }
			}
			return filteredList;
		}

		public override bool DisplayNewButton()
		{
            return false;
		}

		public override string[] ColumnNames(int columnMode)
		{
			return new string[] { "Type", "Name", "Address" };
		}

    	/// <summary>
    	/// Three widths in the same order as ColumnNames and ToStringArray: type, name and address.
    	/// </summary>
    	public override int[] ColumnWidths(int columnMode)
		{
            return new int[]{30, 120, 160};
        }
	}

    public class RedirectorPatient : DataItem
    {
		public string Type
		{
			get { return _type; }
			set { if (value!=_type) _type = value; }
		}

	    public bool IsAccountHolder
	    {
		    get { return _isAccountHolder; }
		    set { if (value != _isAccountHolder) _isAccountHolder = value; }
	    }

		public string Address
		{ 
			get { return _address; }
			set { if (value!=_address) _address = value; }
		}

		public Town Town
		{
			get { return _town; }
			set { if (value!=_town) _town = value; }
		}

		public string TownName
		{
			get 
			{
				if (_town == null)
					return "";
				else
					return _town.Name;
			}
		}

		public override string[] ToStringArray(int columnMode)
		{
			return new string[] { _type, _name, _address };
		}

		public override string ToString()
		{
			return "(" + _type + ")  " + _name + " " + _address;
		}


		#region Private Fields

		private string _type							= "";
		private bool _isAccountHolder					= false;
		private string _address							= "";
		private Town _town;

		#endregion
	}
}
