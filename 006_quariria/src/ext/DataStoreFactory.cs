/*
 * Builds a new DataStore on each call, with its condition handler factory fixed to the module
 * given at construction.
 */
namespace quariria.ext
{
    class DataStoreFactory : IDataStoreFactory
    {
        readonly ConditionModule _module;

        public DataStoreFactory(ConditionModule module)
        {
            _module = module;
        }

        public IDataStore GetDataStoreObject()
        {
            return new DataStore(new ConditionHandlerFactory(_module));
        }
    }
}
