/*
 * Factory that hands out an IDataStore implementation to callers.
 */
namespace quariria.ext
{
	public interface IDataStoreFactory
	{
		IDataStore GetDataStoreObject();
	}
}
