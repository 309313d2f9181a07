/*
 * Creates a new patient export data store on each call. It uses the PatientExport condition
 * handler and the root and row element names given at construction.
 */
namespace quariria.ext
{
    class PatientExportDataStoreFactory : IDataStoreFactory
    {
        readonly string _rootNodeName;
        readonly string _rowNodeName;

        public PatientExportDataStoreFactory(string rootNodeName, string rowNodeName)
        {
            _rootNodeName = rootNodeName;
            _rowNodeName = rowNodeName;
        }

        public IDataStore GetDataStoreObject()
        {
            return new PatientExportDataStore(new ConditionHandlerFactory(ConditionModule.PatientExport), _rootNodeName, _rowNodeName);
        }
    }
}
