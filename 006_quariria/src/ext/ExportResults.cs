/*
 * Pairs the XML and HTML file names passed to an export callback.
 */
namespace quariria.ext
{ 
	public struct ExportResults
	{
		public string XmlFileName;
		public string HtmlFileName;
	}
}
