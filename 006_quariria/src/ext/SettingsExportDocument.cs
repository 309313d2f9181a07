/*
 * Builds a settings export document by walking every value of the SettingsExportModules enum. For
 * each value it asks the module factory for an XML fragment and gathers the fragments under a
 * BPSEHRV2 root. It saves the result as SettingsExport.xml in OutputLocation and passes it to the
 * caller's callback. A module that throws is logged and skipped, and the running count of rendered
 * modules decides IsExportSuccessFul.
 */
using CYSATEC.ELLERA.XmlEHRV2Library;
using quariria.helpers;
using quariria.service;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Newtonsoft.Json;
using quariria.model;

namespace quariria.ext
{
	internal class SettingsExportDocument : ISettingsExportDocument
    {
        /// <summary>
        /// Static, so shared by every instance; set as each module starts in GetExportSettings and
        /// cleared at the end of Generate.
        /// </summary>
        private static string _currentModuleName = "";
		private int _noOfModulesExported = 0;
        private string _outputLocation = string.Empty;
        public string OutputLocation {
            get
            {
                return _outputLocation;
            }
            set
            {
                _outputLocation = value;
            }
        }
        private readonly SettingsExportModules _modulesToBeExported;
		private readonly ILogger _logger;
        /// <summary>
        /// True only when the count of modules that rendered without an exception equals the number
        /// of enum names.
        /// </summary>
        public bool IsExportSuccessFul => Enum.GetNames(typeof(SettingsExportModules)).Length == _noOfModulesExported;

		internal SettingsExportDocument(SettingsExportModules modulesToBeExported , ILogger logger)
		{
            _modulesToBeExported = modulesToBeExported;
			_logger = logger;
        }

		public void Generate(Action<ExportSettingResults> settingExportFile)
		{

			// Reset so a second Generate on the same instance does not add to the previous run's
			// count.
			_noOfModulesExported = 0;

			LogMe("Settings export Started on " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss tt"));
			LogMe(Enum.GetNames(typeof(SettingsExportModules)).Length.ToString() + " Modules to export.");
			
			try
			{
				// If building, saving or the caller's callback throws, the count is zeroed below
				// so IsExportSuccessFul reports failure even when every module rendered.
				settingExportFile(GetExportSettings());
			}
			catch(Exception e)
			{
				LogMe(e.Message);
				_noOfModulesExported = 0;
			}

			LogMe("Export completed on " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss tt"));
			LogMe(Enum.GetNames(typeof(SettingsExportModules)).Length.ToString() + " Modules exported.");
			LogMe("************************************************************************");
			_currentModuleName = "";
		}

        public string SaveAsHtml(string inputXml, string outputLocation)
        {
           return SettingExportXMLTransformer.ToHtml(inputXml, outputLocation);
        }
        
		private ExportSettingResults GetExportSettings()
		{
			var exportXDocument = new XDocument(
				new XDeclaration("1.0", "ISO-8859-1", "yes")//no windows-1252
				);
			_noOfModulesExported = 0;

			XElement root = new XElement("BPSEHRV2");

			// Names are visited in enum declaration order, so the module elements appear in that
			// order under the root; parsing each name back gives the value the factory switches
			// on.
			foreach (var requestedModule in Enum.GetNames(typeof(SettingsExportModules)))
			{
				var moduleObject = (SettingsExportModules)Enum.Parse(typeof(SettingsExportModules), requestedModule);
				// A failing module is logged and left out of the document, and the counter is not
				// incremented for it.
				try
				{
					_currentModuleName = moduleObject.ToString();
					LogMe(moduleObject.ToString() + " Module Export started.");
					root.Add(SettingExportModuleFactory.GetModuleObject(moduleObject).Render());
                    LogMe(moduleObject.ToString()+" Module Exported Successfully.");
					_noOfModulesExported++;
				}
				catch(Exception e)
				{
					LogMe(moduleObject.ToString() + " got exception: " + e.Message );
				}
                
            }
			exportXDocument.AddFirst(root);

			// The file name is fixed, so each run overwrites SettingsExport.xml; an empty location
			// yields a path relative to the current working directory.
			var filename = Path.Combine(_outputLocation,"SettingsExport");
			// XDocument.ToString omits the XML declaration, so only the saved file carries the
			// ISO-8859-1 declaration.
			var settingExportResults = new ExportSettingResults { XML = exportXDocument.ToString(), XmlFileName = filename + ".xml" };
            exportXDocument.Save(settingExportResults.XmlFileName);

			return settingExportResults;
		}

        private void LogMe(string messageToLog)
        {
			// A null logger turns logging off instead of throwing.
			_logger?.LogMessage(messageToLog);
        }

		public string GetCurrentModuleName()
		{
			return _currentModuleName;
		}
	}
}
