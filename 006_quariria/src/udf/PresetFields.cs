/*
 * Holds one shared, lazily built list of preset fields that reloads itself on access whenever it
 * reports being expired.
 */
using hmbusiness;
using hmbusiness.db_wrapper;
using quariria.model;

namespace quariria.udf
{
    public partial class PresetFields : quariria.model.DataList
    {
        private static PresetFields _all;
        public static PresetFields All
        {
            get
            {
                if (_all == null)
                {
                    // The first access builds the shared list with no owner and loads it before it
                    // is returned.
                    _all = new PresetFields(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }
                return _all;
            }
        }

        public PresetFields(DataItem owner) : base(owner)
        {

        }

        public override void Refresh()
        {
            base.Refresh();

            // Reloads after the base refresh has run.
            Load();
        }
    }
}
