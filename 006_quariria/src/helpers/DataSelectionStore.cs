/*
 * Stores named selections in dbo.u_dataitemselection, grouped by a key. Only rows with status 0
 * are live. Deleting sets status 2, so the row stays in the table but drops out of every query
 * here.
 */
using dbx = lanvevel;

namespace quariria.helpers {
	using System;
	using System.Data;

	public static class DataSelectionStore {
		public static void GetUserEntryByKey(string key, Action<IDataReader> read) {
			// Calls read once per live row, ordered by name.
			dbx.DatabaseExtensions.with(@"select [dataitemselectionid], [name], [items] from dbo.u_dataitemselection where ([key] = @key) and ([status] = 0) order by [name]", "@key varchar(max)",
				r => { read(r); }, key);
		}

		public static void UpdateUserEntry(string key, string name, string items) {
			dbx.DatabaseExtensions.with(@"update dbo.u_dataitemselection set [items] = @items where ([key] = @key) and ([name] = @name) and ([status] = 0)", "@key varchar(max), @name varchar(max),@items varchar(max)", key, name, items);
		}

		public static void AddUserEntry(string key, string name, string items) {
			// Does not check for an existing live row with the same key and name.
			dbx.DatabaseExtensions.with(@"insert into dbo.u_dataitemselection ([key], [name], [items], [status]) values (@key,@name,@items,0)", "@key varchar(max), @name varchar(max),@items varchar(max)", key, name, items);
		}

		public static void DeleteEntryByKeyAndName(string key, string name) {
			dbx.DatabaseExtensions.with(@"update dbo.u_dataitemselection set [status] = 2 where ([key] = @key) and ([name] = @name) and ([status] = 0)", "@key varchar(max), @name varchar(max)", key, name);
		}

        public static int GetDefaultVaFormat() {
            int defaultValue = 0;

            // Returns 0 when the table has no rows; with several rows, the last one read wins.
            dbx.DatabaseExtensions.with(@"
                    select
                        [vaformat]
                    from
                        dbo.u_aoption
                ", "", r => { defaultValue = dbx.DatabaseExtensions.to<int>("vaformat", r); });

            return defaultValue;
        }

    }
}
