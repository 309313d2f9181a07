using System.Xml;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;


namespace GP2GP.Utility
{
    /// <summary>
    /// This class performs the XSL transformation on Xml passed to it.
    /// </summary>
    public class Transformer
    {
        /// <summary>
        /// This method performs the transformation to the ouput file
        /// </summary>
        /// <param name="xmlFileName">The XML prescription file that will be transformed.</param>
        /// <param name="xsltFileName">The XML file that contains the script needed to perform the transform.</param>
        /// <param name="htmlFileName">The output file.  This should be the same the same as the input XML, except with a *.html extension.</param>
        public void toHTMLFile(string xmlFileName, string xsltFileName, string htmlFileName)
        {
            XDocument myResult = getHTML(xmlFileName, xsltFileName);
            myResult.Save(htmlFileName);
        }

        /// <summary>
        /// This method peforms the transformation to HTML and instead of a file, it returns a string.
        /// Useful when the XML prescriptio file has been generated naturally in the DIMs and is yet to be 
        /// saved as a file.
        /// </summary>
        /// <param name="xmlFileName">The XML prescription file that will be transformed into HTML</param>
        /// <param name="xsltFileName">The XML (XSLT) file that contains the script to perform the transform.</param>
        /// <returns>A string containing the concatenated HTML containing the HTML rendering of the XML prescription file.</returns>
        public string getHTMLString(string xmlFileName, string xsltFileName)
        {
            XDocument htmlRendering = getHTML(xmlFileName, xsltFileName);
            return htmlRendering.ToString();
        }

        /// <summary>
        /// Both paths load the whole input and stylesheet into memory; the result must be
        /// well-formed XML because it is written into an XDocument.
        /// </summary>
        private XDocument getHTML(string xmlFileName, string xsltFileName)
        {
            XElement source = XElement.Load(xmlFileName);
            string compiledTransform = File.ReadAllText(xsltFileName);
            XDocument Result = new XDocument();
            // Disposing the writer flushes the transform output into Result, so Result is only
            // complete after this block.
            using (XmlWriter outputXml = Result.CreateWriter())
            {
                XslCompiledTransform xt = new XslCompiledTransform();
                // The stylesheet is loaded from text, so relative imports or includes inside it
                // have no file base to resolve against.
                StringReader sw = new StringReader(compiledTransform);
                xt.Load(XmlReader.Create(sw));
                xt.Transform(source.CreateReader(), outputXml);
            }
            return Result;
        }
    }
}
