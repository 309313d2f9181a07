/*
 * Like ExportResults, plus the XML text itself, for settings export callbacks.
 */
namespace quariria.ext
{
	public struct ExportSettingResults
	{
		public string XML;
		public string XmlFileName;
		public string HtmlFileName;
	}
}
