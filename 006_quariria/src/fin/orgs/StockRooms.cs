/*
 * Keeps one shared, lazily loaded list of stock rooms: units whose master row has role 'Unit' and
 * whose organisation row is internal and not bookable. The All property builds the list on first
 * use and reloads the same instance once Expired reports true. Load refreshes existing entries in
 * place, adds new ones, then sorts. The lookup methods scan whatever the list currently holds, so
 * they reflect the most recent Load.
 */
using System;
using quariria.model;
using System.Data;
using quariria.viewinterfaces;
using lanvevel;
using System.Linq;
using quariria.setup;
using quariria.fin.orgs;

namespace quariria.fin.orgs
{
    public class StockRooms : Units
    {
        #region Property backingfields
        // Class variables //
        static StockRooms _all = null;
        #endregion

        #region Properties
        public static StockRooms All
        {
            get
            {
                if (_all == null)
                {
                    // Created with no owner and filled at once, so the first caller never receives
                    // an unloaded list.
                    _all = new StockRooms(null);
                    _all.Load();
                }
                else
                {
                    // The cached instance is reloaded in place rather than replaced, so references
                    // callers already hold to the list stay current.
                    if (_all.Expired)
                        _all.Load();
                }

                return _all;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of the stock rooms collection.
        /// </summary>
        public StockRooms(quariria.model.DataItem owner) : base(owner) { }

        //Methods

        /// <summary>
        /// Load all the stock rooms.
        /// </summary>
        public override void Load()
        {
            LastLoaded = System.DateTime.Now;
            // Rows are merged between DoBeginUpdate and the closing DoEndUpdate, after the load
            // time has been stamped.
            DoBeginUpdate();
            "select u_master.[masterid], u_master.[name], u_master.[bldgbox], u_master.[streetnum], u_master.[streetname], u_master.[fk_town_townid], u_org.[shortcode], u_master.[status], u_org.[backcolour], u_org.[forecolour], u_org.[internal], u_org.[inhosp], u_org.[fk_facility_masterid] from dbo.u_master join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid]) where u_master.[role] = 'Unit' and u_org.[internal] = 1 and u_org.[bookable] = 0"
            .with("", delegate (IDataReader r) // Then Load the Units.
            {
                // Rows are matched to existing entries by master id, so a reload updates the same
                // Unit objects instead of duplicating them; only unseen ids are added.
                Unit one = FindById(r.to<int?>("masterid"));
                if (one == null)
                {
                    one = Add(r.to<int>("masterid"), r.to<string>("name"));
                    // A newly added unit is marked clean because its values come from the
                    // database, not from an edit.
                    one.Dirty = false;
                }

                one.Name = r.to<string>("name");
                one.BuildingBox = r.to<string>("bldgbox");
                one.StreetNumber = r.to<string>("streetnum");
                one.StreetName = r.to<string>("streetname");
                one.Town = Towns.All.FindById(r.to<int?>("fk_town_townid"));
                one.ShortCode = r.to<string>("shortcode");
                one.BackColor = r.to<int?>("backcolour");
                one.ForeColor = r.to<int?>("forecolour");

                // Dirty is reset after the name, address, code and colour fields are copied, so
                // values read from the database do not count as edits.
                one.Dirty = false;
                one.Status = r.to<byte>("status");

                // Internal is set to true outright because the query returns only rows with
                // internal = 1; InHosp is true only for a stored value of 1.
                one.Internal = true;
                one.InHosp = r.to<byte>("inhosp") == 1;
                one.FacilityParent = Facilities.All.FindById(r.to<int?>("fk_facility_masterid"));
            });

            Sort();
            DoEndUpdate();
        }

        #region Find methods in collection
        /// <summary>
        /// Scans units that have a facility parent, in list order, and stops at the first whose
        /// facility id equals the licensee id. If none matches, the last unit scanned is returned,
        /// and null if no unit has a facility parent. Example: units A (facility 3) and B (facility
        /// 5) give A for licensee 3 and B for licensee 9.
        /// </summary>
        public Unit GetDefaultUnit()
        {
            Unit retValue = null;
            int? licenseSC = Statics.UDFProperty.LicenseeId();
            foreach (Unit u in this.List.Cast<Unit>().Where(u => u.FacilityParent != null))
            {
                int? ufId = u.FacilityParent.Id;
                int? licId = licenseSC;
                if (ufId == licId)
                {
                    retValue = u;
                    break;
                }
                retValue = u;
            }
            return retValue;
        }

        /// <summary>
        /// Gets all the Stockrooms of ONE Facillity IE for 1 FacilityParent
        /// </summary>
        /// <param name="parentFacilityId">int id of the Facility whose Stockrooms we want</param>
        /// <returns>Stockrooms of ONE Facillity IE for 1 FacilityParent in type Units</returns>
        public Units GetAllUnitsOfaFacility(int parentFacilityId)
        {
            // The result is a new collection with no owner; units without a facility parent are
            // skipped, and an unmatched id gives an empty collection rather than null.
            Units retValue = new Units(null);
            foreach (Unit u in this.List.Cast<Unit>().Where(u => u.FacilityParent != null).Where(u => u.FacilityParent.Id == parentFacilityId))
            {
                retValue.Add(u);
            }
            return retValue;

        
        }



        #endregion

        /// <summary>
        /// Reports if a new stock room can be created, not allowed.
        /// </summary>
        /// <returns>Returns false.</returns>
        public override bool DisplayNewButton()
        {
            // New entries are declined for stock rooms.
            return false;
        }

        #endregion
    }
}
