namespace quariria.ext
{
    /// <summary>
    /// Makes settings export data stores: the caller names the root and row elements, as for the
    /// patient export, and placeholders are filled through SettingsExportCondition.
    /// </summary>
    class SettingsExportDataStoreFactory : IDataStoreFactory
    {
        readonly string _rootNodeName;
        readonly string _rowNodeName;

        public SettingsExportDataStoreFactory(string rootNodeName, string rowNodeName)
        {
            _rootNodeName = rootNodeName;
            _rowNodeName = rowNodeName;
        }

        public IDataStore GetDataStoreObject()
        {
            return new PatientExportDataStore(new ConditionHandlerFactory(ConditionModule.SettingsExport), _rootNodeName, _rowNodeName);
        }
    }
}
