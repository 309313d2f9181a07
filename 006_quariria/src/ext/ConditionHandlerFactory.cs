/*
 * Maps a ConditionModule value to the handler that fills placeholders in SQL for that module. HISO
 * wraps the base handler. Any value without a case gets NoCondition, whose empty result makes
 * DataStore log the concept as unmapped.
 */
namespace quariria.ext
{
    class ConditionHandlerFactory : IConditionHandlerFactory
    {
        readonly ConditionModule _module;

        /// <summary>
        /// Its name is the module value that GetSql sends to the webtags procedure.
        /// </summary>
        public ConditionModule Module => _module;

        public ConditionHandlerFactory(ConditionModule module)
        {
            _module = module;
        }

        public IConditionHandler GetConditionObject()
        {
            switch (_module)
            {
                case ConditionModule.HISO:
                    return new HISOCondition(new BaseCondition());
                case ConditionModule.Base:
                    return new BaseCondition();
                case ConditionModule.PatientExport:
                    return new PatientExportCondition();
                case ConditionModule.SettingsExport:
                    return new SettingsExportCondition();
                default:
                    return new NoCondition();
            }
        }
    }
}
