/*
 * Holds the reasons that can be given for confidential access, read from the
 * r_confidentialaccessreason table. All returns one shared instance, which is created and loaded
 * on first use and reloaded whenever it reports Expired. Load adds new reasons and updates the
 * names of existing ones, matched by id. Add, FindById and FindByName return the typed
 * ConfidentialAccessReason.
 */
using quariria.model;
using lanvevel;
using System;
using System.Data.SqlClient;

namespace quariria.med
{
    public class ConfidentialAccessReasons : DataList
    {
        // Statics

        private static ConfidentialAccessReasons _all = null;

        public static ConfidentialAccessReasons All
        {

            get
            {
                if (_all == null)
                {
                    // The shared list is created with no owner on first access.
                    _all = new ConfidentialAccessReasons(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    // A stale shared list is reloaded in place, so callers holding the earlier
                    // reference see the new data.
                    _all.Load();
                }
                return _all;
            }
        }

        // Construction

        public ConfidentialAccessReasons(DataItem owner)
            : base(owner)
        {
        }

        public override void Refresh()
        {
            // The base refresh runs before the reload.
            base.Refresh();
            Load();
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            using (SqlConnection conn = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                conn.Open();

                using (var cmd = new SqlCommand(@"
	                select
                        [confidentialaccessreasonid],
                        [name]
	                from
                        dbo.r_confidentialaccessreason
                ", conn))
                {
                    cmd.CommandTimeout = 300;

                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            int reasonId = (int)r["confidentialaccessreasonid"];
                            // A null name becomes an empty string.
                            string name = r["name"] == DBNull.Value ? "" : ((string)r["name"]);

                            // Known ids are updated in place, and reasons that have left the table
                            // are not removed from the list.
                            ConfidentialAccessReason reason = FindById(reasonId);

                            if (reason == null)
                                reason = Add(reasonId, name);

                            reason.Name = name;
                            reason.Dirty = false;
                        }
                    }
                }
            }

            Sort();

            // Selects the first reason after each load.
            SelectedIndex = 0;
            DoEndUpdate();
        }

        /// <param name="id"></param>
        /// <param name="name"></param>
        public new ConfidentialAccessReason Add(int? id, string name)
        {
            var confidentialAccessReasons = base.Add<ConfidentialAccessReason>(id, name);
            return confidentialAccessReasons;
        }

        /// <param name="id"></param>
        public new ConfidentialAccessReason FindById(int? id)
        {
            return base.FindById<ConfidentialAccessReason>(id);
        }

        /// <param name="name"></param>
        public new ConfidentialAccessReason FindByName(string name)
        {
            return base.FindByName<ConfidentialAccessReason>(name);
        }
    }
}
