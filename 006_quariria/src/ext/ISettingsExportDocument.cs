/*
 * Settings counterpart of the patient export: Generate hands an ExportSettingResults to a
 * callback.
 */
using System;

namespace quariria.ext
{
	public interface ISettingsExportDocument
	{
		string OutputLocation { get; set; }
		void Generate(Action<ExportSettingResults> settingsFile);
		string SaveAsHtml(string inputXml, string outputLocation);
		string GetCurrentModuleName();
		bool IsExportSuccessFul { get; }
	}
}
