/*
 * Public entry point for directory lookups. Each constructor picks a credential style, either an
 * API key or a certificate, and wraps it in a single FHIRDirectorySearch. The FhirClient and its
 * handler are therefore built once per Factory and reused by every search until Dispose releases
 * them. Searches turn the caller's plain arguments into SearchParams and await the mapped result.
 */
using quariria.model;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace quariria.fhir
{
    public class Factory : IDisposable
    {
        private readonly FHIRDirectorySearch _client;
        public Factory(string directoryLink, string directoryKey)
        {
            _client = new FHIRDirectorySearch(new BpFhirClientKey(directoryLink, directoryKey));
        }
        public Factory(string directoryLink, X509Certificate nashCertificate)
        {
            _client = new FHIRDirectorySearch(new BpFhirClientNash(directoryLink, nashCertificate));
        }
        public async Task<FhirProviders> FhirSearch(bool useHealthLink, string searchName, int page = 0, int pageSize = 20, long specialtySnomed = 0, string providerNumber = "", string hpiiNumber = "")
        {
            return await _client.FhirSearch(GetParameters(useHealthLink, searchName, page, pageSize, specialtySnomed, providerNumber, hpiiNumber)).ConfigureAwait(false);
        }

        private static Hl7.Fhir.Rest.SearchParams GetParameters(bool useHealthLink, string searchName, int page = 0, int pageSize = 20, long specialtySnomed = 0, string providerNumber = "", string hpiiNumber = "")
        {
            // useHealthLink only chooses which builder turns the arguments into SearchParams. Both
            // builders receive the name, page, size, SNOMED code and identifier filters unchanged.
            return useHealthLink ?
                new HealthlinkParameters().All(searchName, page, pageSize, specialtySnomed, providerNumber, hpiiNumber) :
                new PageCountParameters().All(searchName, page, pageSize, specialtySnomed, providerNumber, hpiiNumber);
        }

        public async Task<FhirProvider> FhirSearchById(string fhirid)
        {
            // The id lookup always uses the HealthLink default includes, whichever builder the
            // name search used.
            return await _client.FhirSearchById(fhirid, new HealthlinkParameters().DefaultIncludes()).ConfigureAwait(false);
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
