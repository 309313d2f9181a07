/*
 * Provides a factory that returns either the plain patient import or a variant that resolves
 * providers referenced in the imported data. When the variant meets a provider id it has not seen,
 * it creates the provider through a stored procedure. It then remembers the mapping from the
 * file's id to the new id. The mapping dictionary lives as long as the import object, so later
 * references to the same file id reuse the provider created earlier.
 */
using lanvevel;
using ELLERA.Common.Response;
using quariria.helpers;
using quariria.model;
using System.Web.UI;
using System;
using System.Collections.Generic;
using ELLERA.Common.Requests;
using ELLERA.Common.Logging;
using ELLERA.XmlEHRV2Library;
using quariria.contracts.util;
using quariria.util;
using quariria.XmlEHRV2Library;

namespace quariria.ext
{
    public static class PatientImportFactory
    {
        public static ModuleBaseImport GetPatientImportObject(ILogger fileLogger) => new PatientImport(fileLogger);

        public static ModuleBaseImport GetPatientImportObjectWithProvider(ILogger fileLogger) => new PatientImportWithProviders(fileLogger);
    }
    internal class PatientImportWithProviders : PatientImport
    {
        /// <summary>
        /// Keyed by the provider id read from the file, valued by the id AddProvider obtained;
        /// filled only by AddProvider.
        /// </summary>
        private readonly Dictionary<int, int> _matchedProviders = new Dictionary<int, int>();

        internal PatientImportWithProviders(ILogger exportLog) : base(exportLog)
        {
            
        }

        public override int Import(ExportModules modulesToImport, string xmlfile)
        {
            return base.Import(modulesToImport, xmlfile);
        }

        /// <summary>
        /// Resolution order: a non-positive file id returns presetProvider; a cached mapping above
        /// 0 wins; a missing name falls back to presetProvider; otherwise a new provider is
        /// created. Example: id 7 first seen with a name creates a provider, say 120, and later
        /// calls with 7 return 120 without touching the database.
        /// </summary>
        internal override int GetProvider(int presetProvider,bool samePractice ,int providerId, int isInternal = 1,string providerName = "")
        {
            if (providerId <= 0)
                return presetProvider;

            var newProvider = 0;
            // When the key is absent TryGetValue leaves newProvider at 0, which the next test
            // treats as no match.
            _matchedProviders.TryGetValue(providerId, out newProvider);

            if (newProvider > 0)
                return newProvider;

            // Without a name no provider can be created, so the preset is used instead.
            if (String.IsNullOrEmpty(providerName))
                return presetProvider;

            return AddProvider(providerId, isInternal, providerName);
        }

        private int AddProvider(int providerIdFromFile ,int isInternal, string providerName)
        {
            var newProviderId = 0;
            "exec [dbo].[PE_AddProvider]".with("", dr =>
            {
                newProviderId = "NEWPROVIDERID".to<int>(dr);
            },
            providerName, isInternal, LoggedInUserName);

            // Recorded so later GetProvider calls with the same file id return this id directly.
            _matchedProviders.Add(providerIdFromFile, newProviderId);
            return newProviderId;
        }
    }
}
