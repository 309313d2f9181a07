/*
 * Returns a data store whose conditions are always those of the HISO module.
 */
namespace quariria.ext
{
    public class HisoDataStoreFactory : IDataStoreFactory
    {
        public IDataStore GetDataStoreObject()
        {
            return new DataStoreFactory(ConditionModule.HISO).GetDataStoreObject();
        }
    }
}
