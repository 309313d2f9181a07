/*
 * Shared node and attribute names for a Data, Row, Column document layout.
 */
namespace quariria.ext
{
	public static class DataProviderConstants
	{
		public const string RootNodeName = "Data";
		public const string RowNodeName  = "Row";
		public const string ColumnNodeName = "Column";
		public const string AttributeName = "name";
	}
}
