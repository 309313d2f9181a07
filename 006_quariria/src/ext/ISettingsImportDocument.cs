/*
 * Runs a settings import and reports the module name and whether it succeeded.
 */
namespace quariria.ext
{
	public interface ISettingsImportDocument
	{
		void ImportSettings();
		string GetCurrentModuleName();
		bool IsImportSuccessFul { get; }
	}
}
