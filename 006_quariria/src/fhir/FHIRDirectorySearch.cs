/*
 * Runs PractitionerRole searches against a FHIR directory and turns the returned bundles into
 * provider objects. The constructor takes one FhirClient from the credential-specific BpFhirClient
 * and keeps it for the object's lifetime. Both search methods log any failure of the server call
 * and then rethrow it, so callers still see the exception. Both pass the bundle through the same
 * mapping step, and disposing this object disposes the client.
 */
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using quariria.helpers;
using System;
using System.Threading.Tasks;

namespace quariria.fhir
{
    internal class FHIRDirectorySearch : IDisposable
    {
        private readonly FhirClient _fhirClient;
        private readonly ILogger _logger;
        internal FHIRDirectorySearch(BpFhirClient bpFhirClient)
        {
            _fhirClient = bpFhirClient.GetFhirClient();
            _logger = DbLoggerFactory.GetLogger();
            // The client is requested before this check, so a null from GetFhirClient surfaces as
            // a construction failure.
            if (_fhirClient == null) throw new InvalidOperationException("No connection details set for the FHIR Provider!");
        }

        internal async Task<FhirProviders> FhirSearch(SearchParams searchParams)
        {
            Bundle bundle;
            try
            {
                bundle = await _fhirClient.SearchAsync<PractitionerRole>(searchParams).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogMessage("FHIR Name Search error:" + ex.Message);
                throw;
            }

            return GetPrividersFromBundle(bundle);
        }

        internal async Task<FhirProvider> FhirSearchById(string fhirId, string[] includes)
        {
            if (string.IsNullOrEmpty(fhirId)) throw new ArgumentNullException("Invalid or empty FHIRID");
            Bundle bundle;
            try
            {
                // The includes ask the server to put related resources in the same bundle, so that
                // they reach the mapping step.
                bundle = await _fhirClient.SearchByIdAsync<PractitionerRole>(fhirId, includes).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogMessage("FHIRID Search error:" + ex.Message);
                throw;
            }
            // Only the first mapped entry is returned.
            return GetPrividersFromBundle(bundle)?[0] as FhirProvider;
        }

        private FhirProviders GetPrividersFromBundle(Bundle bundle)
        {
            FhirProviders fhirProviders = new FhirProviders(null);
            // A null bundle yields an empty collection without calling the mapper.
            if (bundle == null) return fhirProviders;
            try
            {
                fhirProviders = FhirProviders.Factory.Map(bundle);
            }
            catch (Exception ex)
            {
                _logger.LogMessage(ex.Message);
                throw;
            }

            return fhirProviders;
        }
        public void Dispose()
        {
            _fhirClient?.Dispose();
        }
    }
}
