/*
 * Read-only value for one master row: its id, type code and display name.
 */
namespace quariria.helpers {
	public struct MasterDictionaryRecord {
		public int Id { get; }
		public string Type { get; }
		public string Name { get; }

		public MasterDictionaryRecord(int id, string type, string name) {
			Name = name;
			Id = id;
			Type = type;
		}
	}
}
