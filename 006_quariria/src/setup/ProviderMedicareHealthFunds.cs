/*
 * Loads, for one provider, the health-fund arrangements with status 0 from u_provfund, each joined
 * to its organisation's brand id. Every row is linked to insurer and provider objects from the
 * shared Insurers.All and Providers.All lists. The owning item's Id selects the provider, and the
 * constructor loads at once, so an owner must be supplied. Each ProviderMedicareHealthFund holds a
 * payee id, a work type, a health fund and principal and original providers. It shows these as
 * five grid columns and writes itself back through the ProviderFundDetailsUpdate stored procedure.
 */
using lanvevel;
using quariria.model;
using hmmedicare;
using System;
using System.Data;
using quariria.fin.orgs;

namespace quariria.setup
{
    public class ProviderMedicareHealthFunds : DataList
    {
        /// <summary>
        /// Load runs inside the constructor and reads Owner.Id. The owner passed here must
        /// therefore be non-null before the list is built.
        /// </summary>
        public ProviderMedicareHealthFunds(DataItem owner) : base(owner) { Load(); }

        public override void  Refresh()
        {
            base.Refresh();

            Load();
        }
        public void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            "SELECT dbo.u_provfund.*, dbo.u_org.brandid FROM dbo.u_provfund LEFT OUTER JOIN dbo.u_org ON dbo.u_org.FK_MASTER_MASTERID = dbo.u_provfund.FK_MASTER_MASTERID  WHERE dbo.u_provfund.status = 0 AND dbo.u_provfund.FK_PROVIDER_PROVIDERID = @Providerid".with("@Providerid int", delegate(IDataReader r)
            {
                // An existing entry with the same provfundid is reused, so a refresh updates
                // entries in place.
                ProviderMedicareHealthFund item = FindById(r.to<int?>("provfundid"));
                // A new entry is named after the joined brand id, or an empty string when the left
                // join found no organisation.
                if (item == null) item = Add(r.to<int?>("provfundid"), ((r.to<String>("brandid")) ?? ""));
                item.PayeeId = (r.to<String>("payeeid")) ?? "";
                item.Worktype = r.to<byte>("worktype");
                // Fund and providers are looked up in the shared Insurers.All and Providers.All
                // lists, not built from the row.
                item.HealthFund = (Insurers.All.FindById(r.to<int?>("fk_master_masterid")));
                item.PrincipalProvider = Providers.All.FindById(r.to<int?>("fk_mainprov_providerid"));
                item.OriginalProvider = Providers.All.FindById(r.to<int?>("fk_provider_providerid"));
            }, Owner.Id);

            Sort();

            DoEndUpdate();
        }

		#region FINDINGS

        public ProviderMedicareHealthFund Add(int? id, string name) { return (ProviderMedicareHealthFund)this.Add<ProviderMedicareHealthFund>(id, name); }
        public ProviderMedicareHealthFund FindById(int? id) { return (ProviderMedicareHealthFund)this.FindById<ProviderMedicareHealthFund>(id); }

        /// <summary>
        /// Returns the first entry whose linked health fund has this brand id, skipping entries
        /// with no fund. It compares the insurer's Brandid, not the entry name taken from the join.
        /// </summary>
        public ProviderMedicareHealthFund FindByBrandId(String brandId)
        {

            return (ProviderMedicareHealthFund)_list.Find(delegate(DataItem item)
            {
                return ((ProviderMedicareHealthFund)item).HealthFund != null && ((ProviderMedicareHealthFund)item).HealthFund.Brandid == brandId;
            });
        }
		#endregion

		
		/// <summary>
		/// Five columns, in the same order as the values from ToStringArray.
		/// </summary>
		public override string[] ColumnNames(int columnMode) { return new string[] { "Fund Name", "BrandId", "PayeeId", "WorkType", "Principal Provider" }; }
		public override int[] ColumnWidths(int columnMode) { return new int[] { 100, 40, 40, 80, 150 }; }
    }

    public class ProviderMedicareHealthFund : DataItem
    {
        Provider _originalProivder = null;
        /// <summary>
        /// The provider named by fk_provider_providerid, which is the provider whose id filtered
        /// the load.
        /// </summary>
        public Provider OriginalProvider
        {
            get { return _originalProivder; }
            set { if (value != _originalProivder) _originalProivder = value; }
        }
        Provider _principalProvider = null;
        public Provider PrincipalProvider
        {
            get { return _principalProvider; }
            set { if (value != _principalProvider) _principalProvider = value; }
        }
        Insurer _healthFund = null;
        public Insurer HealthFund
        {
            get { return _healthFund; }
            set { if (value != _healthFund) _healthFund = value; }
        }
        byte _worktype = 0;
        public byte Worktype
        {
            get { return _worktype; }
            set { if (value != _worktype) _worktype = value; }
        }
        String _payeeId = "";
        public String PayeeId
        {
            get { return _payeeId; }
            set { if (value != _payeeId) _payeeId = value; }
        }
        public void UpdateProviderHealthFundDetails()
        {
            String SQL = "exec ProviderFundDetailsUpdate @provfundid, @payeeid, @worktype, @status, @fk_provider_providerid, @fk_master_masterid, @fk_mainprov_providerid, @UserName";
            // The first column of the result row is stored as this entry's id, so a saved new
            // entry carries the id the procedure returns. When no principal provider is set, the
            // original provider's id is sent in its place.
            SQL.with("@provfundid int, @payeeid varchar(100), @worktype tinyint, @status tinyint, @fk_provider_providerid int, @fk_master_masterid int, @fk_mainprov_providerid int, @UserName varchar(50)", delegate(IDataReader r)
            {
                this._id = (int?)r.GetValue(0);
            }, _id, _payeeId, _worktype, _status, _originalProivder != null ? _originalProivder.Id.ToString() : "NULL", _healthFund != null ? _healthFund.Id.ToString() : "NULL", _principalProvider != null ? _principalProvider.Id : _originalProivder.Id, quariria.viewinterfaces.Statics.Property.Get("{CURRENTUSERFULLNAME}"));
        }
			
		public override String[] ToStringArray(int columnMode)
		{
            String wtype = "";
            // Work type 3 shows as "Agreement" and 2 as "Scheme/Contract". Every other value,
            // including the default 0, shows as "None".
            if (_worktype == 3)
            {
                wtype = "Agreement";
            }
            else if (_worktype == 2)
            {
                wtype = "Scheme/Contract";
            }
            else
            {
                wtype = "None";
            }
            // The fund columns are blank when no health fund is set; the principal-provider column is blank when none is set.
            return new String[] { _healthFund != null ? _healthFund.Name : "", _healthFund != null ? _healthFund.Brandid : "", _payeeId, wtype, _principalProvider != null ? _principalProvider.Name + " " + _principalProvider.LocationDescription : "" } ;
		}

        /// <summary>
        /// Example: original provider "Clinic A" at location "North" with fund brand "B1" gives
        /// "Clinic A North B1".
        /// </summary>
        public override string ToString()
        {
            // The provider part is blank when no original provider is set; the fund part is blank when no health fund is set.
            return (_originalProivder != null ? _originalProivder.Name + " " + _originalProivder.LocationDescription : "") + " " + (_healthFund != null ? _healthFund.Brandid : "");
        }
    }
}
