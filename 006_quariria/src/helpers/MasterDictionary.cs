/*
 * Loads every row of u_master into memory, keyed by master id, with a display name chosen by type.
 */
using System.Collections.Generic;

namespace quariria.helpers {
	using dbx = lanvevel;

	public class MasterDictionary {
		public Dictionary<int, MasterDictionaryRecord> Masters { get; }

		public MasterDictionary() {
			Masters = new Dictionary<int, MasterDictionaryRecord>();

			dbx.DatabaseExtensions.with(@"select [masterid], [type], [surname], [firstnames], [name] from u_master", "",
				r => {
					var masterid = dbx.DatabaseExtensions.to<int>("masterid", r);
					var type = dbx.DatabaseExtensions.to<string>("type", r);
					// Type "O" uses the name column, with null becoming ""; any other type gives
					// "surname, firstnames", for example "Smith, Jane".
					var name = dbx.DatabaseExtensions.to<string>("type", r) == "O" ? dbx.DatabaseExtensions.to<string>("name", r) ?? "" : dbx.DatabaseExtensions.to<string>("surname", r) + ", " + dbx.DatabaseExtensions.to<string>("firstnames", r);

					var mr = new MasterDictionaryRecord(masterid, type, name);
					// Dictionary.Add throws if two rows share a masterid.
					Masters.Add(mr.Id, mr);
				});
		}
	}
}
