/*
 * Generates a patient export to OutputLocation and reports file names through an ExportResults
 * callback instead of a return value; IsExportSuccessFul tells whether it worked.
 */
namespace quariria.ext
{
	using System;
	using System.Xml.Linq;

	public interface IPatientExportDocument
	{
		string OutputLocation { get; set; }
		void Generate(bool excludeConfidential, bool saveXml, bool saveHtml, Action<ExportResults> patientFile);
		string SaveAsHtml(XContainer xDoc, string outputLocation);
		int GetCurrentPatientId();
		string GetCurrentPatientName();
		bool IsExportSuccessFul { get; }
	}
}
