/*
 * Returns the data for a concept identifier as XML text.
 */
namespace quariria.ext
{
	public interface IDataStore
	{
		string GetDataAsXml(string conceptId);
	}
}
