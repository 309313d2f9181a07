/*
 * Defines the per-module renderers for the settings export and the factory that maps each
 * SettingsExportModules value to one. Four global modules each emit a single element: the running
 * assembly's version, its name, the encrypted licensee and the export time. Most other modules are
 * GenericModule instances fed by a SettingsExportDataStoreFactory built from a collection name and
 * a second name. LocationCertifications and CommTypes render through the base class and then
 * encrypt the password in each row. Values the switch does not handle fall through to a RootBase.
 */
using CYSATEC.ELLERA.XmlEHRV2Library;
using lanvevel;
using quariria.helpers;
using quariria.model;
using quariria.service;
using System;
using System.Xml.Linq;

namespace quariria.ext
{
	#region global modules
	internal class SettingsExportELLERAVersion : ModuleBaseExport
    {
        /// <summary>
        /// GetExecutingAssembly is the assembly holding this code, so the version reported is this
        /// library's, not the host application's.
        /// </summary>
        public override XElement Render() => new XElement("ELLERAVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
    }

    internal class SettingsExportELLERAProduct : ModuleBaseExport
    {
        /// <summary>
        /// Uses the assembly's simple name, again of the assembly containing this class.
        /// </summary>
        public override XElement Render() => new XElement("ELLERAProduct", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);

    }

    internal class SettingsExportELLERALicensee : ModuleBaseExport
    {
        /// <summary>
        /// Licensee and account number are joined with a colon before encryption, so both travel as
        /// one encrypted value.
        /// </summary>
        public override XElement Render() => new XElement("ELLERALicensee", SecureData.EncryptString(SettingsExportHelpers.GetLicensee() + ":" + SettingsExportHelpers.GetLicenseAccountNumber()));
    }

    internal class SettingsExportExportDate : ModuleBaseExport
    {
        /// <summary>
        /// InvariantCulture fixes the AM/PM designator and separators regardless of machine
        /// culture; the hour is 12-hour without a leading zero, so 15:07 renders as 3:07 with PM.
        /// </summary>
        public override XElement Render() => new XElement("ExportDate", DateTime.Now.ToString("dd/MM/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture));
    }
	#endregion global modules

	internal class LocationCertifications : ModuleBaseExport
	{
        internal LocationCertifications(IDataStore store, string conceptId, ILogger logger) : base(new SettingsExportDataStoreFactory("LocationCertifications", "LocationCertification").GetDataStoreObject(), "LocationCertifications", logger) { }

        /// <summary>
        /// Renders rows through the base, then rewrites each LocationCertification's PASSWORD in
        /// the rendered tree; a row without a PASSWORD element makes Element return null and
        /// throws, which Generate logs as a failed module.
        /// </summary>
        public override XElement Render()
        {
			var renderedModule = base.Render();
			var origTag = renderedModule.Descendants("LocationCertification");
			foreach (var tag in origTag)
			{
				// Non-empty values are replaced by their encrypted form; an empty value stays
				// empty rather than being encrypted.
				tag.Element("PASSWORD").Value = tag.Element("PASSWORD").Value != ""? SecureData.EncryptString(tag.Element("PASSWORD").Value) : tag.Element("PASSWORD").Value;
			}
			return renderedModule;
		}
	}

	internal class CommTypes : ModuleBaseExport
	{
        internal CommTypes(IDataStore store, string conceptId, ILogger logger) : base(new SettingsExportDataStoreFactory("CommTypes", "CommType").GetDataStoreObject(), "CommTypes", logger) { }

        /// <summary>
        /// Same pattern as LocationCertifications, but the rows are CommType elements and the field
        /// is PASSWD.
        /// </summary>
        public override XElement Render()
        {
			var renderedModule = base.Render();
			var origTag = renderedModule.Descendants("CommType");
			foreach (var tag in origTag)
			{
				// Empty PASSWD values are kept as they are; only non-empty ones are encrypted.
				tag.Element("PASSWD").Value = tag.Element("PASSWD").Value != "" ? SecureData.EncryptString(tag.Element("PASSWD").Value) : tag.Element("PASSWD").Value;
			}
			return renderedModule;
		}
	}

	internal static class SettingExportModuleFactory
    {
        /// <summary>
        /// Every call builds a new module and, for data-backed modules, a new data store, so
        /// nothing is shared between exports. For the data-backed cases the first factory argument
        /// and the module name both equal the enum member's name, a pattern to keep when adding a
        /// case.
        /// </summary>
        internal static ModuleBaseExport GetModuleObject(SettingsExportModules requestedModule)
        {
            switch(requestedModule)
            {
                case SettingsExportModules.ELLERAVersion:
                    // The four global modules take no data store; they build their element
                    // directly when rendered.
                    return new SettingsExportELLERAVersion();

                case SettingsExportModules.ELLERAProduct:
                    return new SettingsExportELLERAProduct();

                case SettingsExportModules.ELLERALicensee:
                    return new SettingsExportELLERALicensee();

                case SettingsExportModules.ExportDate:
                    return new SettingsExportExportDate();

                case SettingsExportModules.ProviderTypes:
                    // List modules pass the plural collection name and its singular form, for
                    // example ProviderTypes and ProviderType.
                    return new GenericModule(new SettingsExportDataStoreFactory("ProviderTypes", "ProviderType").GetDataStoreObject(), "ProviderTypes");

                case SettingsExportModules.Revenues:
                    return new GenericModule(new SettingsExportDataStoreFactory("Revenues", "Revenue").GetDataStoreObject(), "Revenues");

                case SettingsExportModules.Facilities:
                    return new GenericModule(new SettingsExportDataStoreFactory("Facilities", "Facility").GetDataStoreObject(), "Facilities");

                case SettingsExportModules.Units:
                    return new GenericModule(new SettingsExportDataStoreFactory("Units", "Unit").GetDataStoreObject(), "Units");

                case SettingsExportModules.LocationCertifications:
                    // Receives null in place of a logger rather than the document's file logger.
                    return new LocationCertifications(new SettingsExportDataStoreFactory("LocationCertifications", "LocationCertification").GetDataStoreObject(),"LocationCertifications",null);

                case SettingsExportModules.Providers:
                    return new GenericModule(new SettingsExportDataStoreFactory("Providers", "Provider").GetDataStoreObject(), "Providers");

                case SettingsExportModules.ProviderSettings:
                    return new GenericModule(new SettingsExportDataStoreFactory("ProviderSettings", "ProviderSetting").GetDataStoreObject(), "ProviderSettings");

                case SettingsExportModules.Organisations:
                    return new GenericModule(new SettingsExportDataStoreFactory("Organisations", "Organisation").GetDataStoreObject(), "Organisations");

                case SettingsExportModules.AssociatedOrganisations:
                    return new GenericModule(new SettingsExportDataStoreFactory("AssociatedOrganisations", "AssociatedOrganisation").GetDataStoreObject(), "AssociatedOrganisations");

                case SettingsExportModules.DefaultFinSetupRules:
                    return new GenericModule(new SettingsExportDataStoreFactory("DefaultFinSetupRules", "DefaultFinSetupRule").GetDataStoreObject(), "DefaultFinSetupRules");

                case SettingsExportModules.ProviderHealthFunds:
                    return new GenericModule(new SettingsExportDataStoreFactory("ProviderHealthFunds", "ProviderHealthFund").GetDataStoreObject(), "ProviderHealthFunds");

                case SettingsExportModules.HealthFundContracts:
                    return new GenericModule(new SettingsExportDataStoreFactory("HealthFundContracts", "HealthFundContract").GetDataStoreObject(), "HealthFundContracts");

                case SettingsExportModules.SecurityGroups:
                    return new GenericModule(new SettingsExportDataStoreFactory("SecurityGroups", "SecurityGroup").GetDataStoreObject(), "SecurityGroups");

                case SettingsExportModules.UserPreferences:
                    return new GenericModule(new SettingsExportDataStoreFactory("UserPreferences", "UserPreference").GetDataStoreObject(), "UserPreferences");

                case SettingsExportModules.PracticePreferences:
                    // The preference modules and AbsetupSettings pass an empty second argument to
                    // the data store factory, unlike the list modules, which pass a singular name.
                    return new GenericModule(new SettingsExportDataStoreFactory("PracticePreferences", "").GetDataStoreObject(), "PracticePreferences");

                case SettingsExportModules.FinancialPreferences:
                    return new GenericModule(new SettingsExportDataStoreFactory("FinancialPreferences", "").GetDataStoreObject(), "FinancialPreferences");

                case SettingsExportModules.DaystayPreferences:
                    return new GenericModule(new SettingsExportDataStoreFactory("DaystayPreferences", "").GetDataStoreObject(), "DaystayPreferences");

                case SettingsExportModules.WorkstationPreferences:
                    return new GenericModule(new SettingsExportDataStoreFactory("WorkstationPreferences", "WorkstationPreference").GetDataStoreObject(), "WorkstationPreferences");

                case SettingsExportModules.PayTypes:
                    return new GenericModule(new SettingsExportDataStoreFactory("PayTypes", "PayType").GetDataStoreObject(), "PayTypes");

                case SettingsExportModules.ProviderAllowUsers:
                    return new GenericModule(new SettingsExportDataStoreFactory("ProviderAllowUsers", "ProviderAllowUser").GetDataStoreObject(), "ProviderAllowUsers");

                case SettingsExportModules.CommTypes:
                    // Like LocationCertifications, built with a null logger and with a Render that
                    // encrypts the password field.
                    return new CommTypes(new SettingsExportDataStoreFactory("CommTypes", "CommType").GetDataStoreObject(), "CommTypes",null);
               case SettingsExportModules.Autotexts:
                    return new GenericModule(new SettingsExportDataStoreFactory("Autotexts", "Autotext").GetDataStoreObject(), "Autotexts");

                case SettingsExportModules.AbsetupSettings:
                    return new GenericModule(new SettingsExportDataStoreFactory("AbsetupSettings", "").GetDataStoreObject(), "AbsetupSettings");

                case SettingsExportModules.Abtypes:
                    return new GenericModule(new SettingsExportDataStoreFactory("Abtypes", "Abtype").GetDataStoreObject(), "Abtypes");

                case SettingsExportModules.AbtypeRules:
                    return new GenericModule(new SettingsExportDataStoreFactory("AbtypeRules", "AbtypeRule").GetDataStoreObject(), "AbtypeRules");

                case SettingsExportModules.Abpageowners:
                    return new GenericModule(new SettingsExportDataStoreFactory("Abpageowners", "Abpageowner").GetDataStoreObject(), "Abpageowners");

                case SettingsExportModules.AbpageownersAutotext:
                    // Here the second name is AbpageownerAutotext, not a plain singular of the
                    // collection name.
                    return new GenericModule(new SettingsExportDataStoreFactory("AbpageownersAutotext", "AbpageownerAutotext").GetDataStoreObject(), "AbpageownersAutotext");

                case SettingsExportModules.AbpageownerGroups:
                    return new GenericModule(new SettingsExportDataStoreFactory("AbpageownerGroups", "AbpageownerGroup").GetDataStoreObject(), "AbpageownerGroups");

                case SettingsExportModules.Abshifts:
                    return new GenericModule(new SettingsExportDataStoreFactory("Abshifts", "Abshift").GetDataStoreObject(), "Abshifts");

                case SettingsExportModules.Shifts:
                    return new GenericModule(new SettingsExportDataStoreFactory("Shifts", "Shift").GetDataStoreObject(), "Shifts");

                case SettingsExportModules.VisualAcuities:
                    return new GenericModule(new SettingsExportDataStoreFactory("VisualAcuities", "VisualAcuity").GetDataStoreObject(), "VisualAcuities");
            }
            // An enum value with no case, or an integer cast to the enum that is not defined in
            // it, gets a RootBase; Generate still counts it as exported if its Render does not
            // throw.
            return new RootBase();
        }
    }
}
