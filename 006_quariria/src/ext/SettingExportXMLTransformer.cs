using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace quariria.ext
{
    /// <summary>
    /// Shows an exported settings document as HTML: a heading per module and a table of names and
    /// values per record.
    /// </summary>
    internal static class SettingExportXMLTransformer
    {
        /// <summary>
        /// Writes SettingsExport.html into the output folder and returns its path.
        /// </summary>
        internal static string ToHtml(string inputXml, string outputLocation)
        {
            var body = new XElement("body", new XElement("h1", "Settings export"));
            foreach (var module in XDocument.Parse(inputXml).Root.Elements())
            {
                body.Add(new XElement("h2", module.Name.LocalName));
                if (!module.HasElements)
                {
                    body.Add(new XElement("p", module.Value));
                    continue;
                }
                // A module holds records, or (the preference modules) its values directly.
                var records = module.Elements().All(e => e.HasElements) ? module.Elements() : new[] { module };
                foreach (var record in records)
                {
                    body.Add(new XElement("table", new XAttribute("border", 1),
                        record.Elements().Select(value => new XElement("tr", new XElement("th", value.Name.LocalName), new XElement("td", value.Value)))));
                }
            }
            var outputFilePath = Path.Combine(outputLocation, "SettingsExport.html");
            File.WriteAllText(outputFilePath, new XElement("html", new XElement("head", new XElement("title", "Settings export")), body).ToString());
            return outputFilePath;
        }
    }
}
