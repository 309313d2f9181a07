using System;

namespace quariria.daystay
{
    /// <summary>
    /// A system wide list of all DRGs
    /// </summary>
    public class DRGs : quariria.model.DataList
    {
        #region Static Properties

        /// <summary>
        /// System wide list of all DRGs
        /// </summary>
        private static DRGs _all = null;
        /// <summary>
        /// Same lazy load and expiry refresh as DRGMDCs.All, also without locking.
        /// </summary>
        public static DRGs All
        {
            get
            {
                if (_all == null)
                {
                    _all = new DRGs(null);
                    _all.Load();
                }
                // Is our copy out of date?
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }
        #endregion

        public DRGs(quariria.model.DataItem owner) : base(owner) { }

        public DRG Add(int? id, string name)
        {
            return this.Add<DRG>(id, name);
        }

        /// <summary>
        /// Finds a DRG based on it's unique ID, returning it as the right type automatically
        /// </summary>
        /// <param name="id">Unique id of the DRG you want to look for</param>
        /// <returns>A DRG object or null</returns>
        public DRG FindById(int? id)
        {
            return this.FindById<DRG>(id);
        }

        public DRG FindByCode(string code)
        {
            return (DRG)base._list.Find(item => ((DRG)item).Code.ToUpper() == code.ToUpper());
        }

        /// <summary>
        /// Updates items matched by drgid and keeps items that are no longer in the table. Each row
        /// also resolves its MDC.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            lanvevel.DatabaseExtensions.with(@"select * from dbo.r_drg order by [code]", "", reader =>
            {
                DRG item = FindById(lanvevel.DatabaseExtensions.to<int?>("drgid", reader));
                if (item == null)
                {
                    item = Add(lanvevel.DatabaseExtensions.to<int?>("drgid", reader), lanvevel.DatabaseExtensions.to<string>("code", reader) + " : " + lanvevel.DatabaseExtensions.to<string>("name", reader));
                }

                item.Code = lanvevel.DatabaseExtensions.to<string>("code", reader) ?? "";
                item.Description = lanvevel.DatabaseExtensions.to<string>("name", reader) ?? "";
                // The first row touches DRGMDCs.All and may load it. An MDC code that is unknown
                // or missing leaves MDC null.
                item.MDC = DRGMDCs.All.FindByCode(lanvevel.DatabaseExtensions.to<string>("mdc", reader) ?? "");
                item.Group = lanvevel.DatabaseExtensions.to<string>("group", reader) ?? "";
                item.Effective = lanvevel.DatabaseExtensions.to<DateTime?>("effective", reader);
                item.Enddate = lanvevel.DatabaseExtensions.to<DateTime?>("enddate", reader);
            });

            // No more items being added or modified
            DoEndUpdate();
        }
    }
}
