/*
 * Names the modules an IConditionHandlerFactory reports through its Module property.
 */
namespace quariria.ext
{
	internal enum ConditionModule
	{
		Base,
		HISO,
		BP,
		PatientExport,
		SettingsExport
	}
}
