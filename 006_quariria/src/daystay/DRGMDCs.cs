using System;

namespace quariria.daystay
{
    /// <summary>
    /// A system wide list of all DRG MDCs
    /// </summary>
    public class DRGMDCs : quariria.model.DataList
    {
        #region Static Properties

        /// <summary>
        /// System wide list of all DRG MDCs
        /// </summary>
        private static DRGMDCs _all = null;
        /// <summary>
        /// Builds the shared list lazily and reloads it once it has expired. There is no locking,
        /// so concurrent first access can load it twice.
        /// </summary>
        public static DRGMDCs All
        {
            get
            {
                if (_all == null)
                {
                    _all = new DRGMDCs(null);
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

        public DRGMDCs(quariria.model.DataItem owner) : base(owner) { }

        public DRGMDC Add(int? id, string name)
        {
            return this.Add<DRGMDC>(id, name);
        }

        /// <summary>
        /// Finds a DRGMDC based on it's unique ID, returning it as the right type automatically
        /// </summary>
        /// <param name="id">Unique id of the DRGMDC you want to look for</param>
        /// <returns>A DRGMDC object or null</returns>
        public DRGMDC FindById(int? id)
        {
            return this.FindById<DRGMDC>(id);
        }

        /// <summary>
        /// Compares codes case-insensitively. code must not be null, and every loaded item must
        /// have a non-null Code, which Load ensures by replacing null with "".
        /// </summary>
        public DRGMDC FindByCode(string code)
        {
            return (DRGMDC)base._list.Find(item => ((DRGMDC)item).Code.ToUpper() == code.ToUpper());
        }

        /// <summary>
        /// Refreshes the list in place. Existing items are matched by drgmdcid and updated, and
        /// items whose rows were removed are kept.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            lanvevel.DatabaseExtensions.with(@"select * from dbo.r_drgmdc order by [code]", "", reader =>
            {
                DRGMDC item = FindById(lanvevel.DatabaseExtensions.to<int?>("drgmdcid", reader));
                if (item == null)
                {
                    // The display name combines code and name, for example "01 : Nervous System".
                    // It is set only when an item is first added, so it is not refreshed on
                    // reload.
                    item = Add(lanvevel.DatabaseExtensions.to<int?>("drgmdcid", reader), lanvevel.DatabaseExtensions.to<string>("code", reader) + " : " + lanvevel.DatabaseExtensions.to<string>("name", reader));
                }

                item.Code = lanvevel.DatabaseExtensions.to<string>("code", reader) ?? "";
                item.Description = lanvevel.DatabaseExtensions.to<string>("name", reader) ?? "";
            });

            // No more items being added or modified
            DoEndUpdate();
        }
    }
}
