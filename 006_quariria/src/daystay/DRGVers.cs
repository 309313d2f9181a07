using System;

namespace quariria.daystay
{
    /// <summary>
    /// A system wide list of all DRG Versions
    /// </summary>
    public class DRGVers : quariria.model.DataList
    {
        #region Static Properties

        /// <summary>
        /// System wide list of all DRG Versions
        /// </summary>
        private static DRGVers _all = null;
        /// <summary>
        /// Same lazy load and expiry refresh as the other lists.
        /// </summary>
        public static DRGVers All
        {
            get
            {
                if (_all == null)
                {
                    _all = new DRGVers(null);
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

        public DRGVers(quariria.model.DataItem owner) : base(owner) { }

        public DRGVer Add(int? id, string name)
        {
            return this.Add<DRGVer>(id, name);
        }

        /// <summary>
        /// Finds a DRGVer based on it's unique ID, returning it as the right type automatically
        /// </summary>
        /// <param name="id">Unique id of the DRGVer you want to look for</param>
        /// <returns>A DRGVer object or null</returns>
        public DRGVer FindById(int? id)
        {
            return this.FindById<DRGVer>(id);
        }

        /// <summary>
        /// Returns the first item with that version, or null if none matches.
        /// </summary>
        public DRGVer FindByVersion(int version)
        {
            return (DRGVer)base._list.Find(item => ((DRGVer)item).Version == version);
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            lanvevel.DatabaseExtensions.with(@"select [drgverid], [drgver] from dbo.r_drgver order by [drgver]", "", reader =>
            {
                DRGVer item = FindById(lanvevel.DatabaseExtensions.to<int?>("drgverid", reader));
                if (item == null)
                {
                    // The display name is "DRG Ver : " followed by the version, for example "DRG
                    // Ver : 5". It is fixed when the item is first added.
                    item = Add(lanvevel.DatabaseExtensions.to<int?>("drgverid", reader), "DRG Ver : " + lanvevel.DatabaseExtensions.to<int>("drgver", reader).ToString());
                }

                item.Version = lanvevel.DatabaseExtensions.to<int>("drgver", reader);
            });

            // No more items being added or modified
            DoEndUpdate();
        }
    }
}
