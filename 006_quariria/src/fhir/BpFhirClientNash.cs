/*
 * Supplies a FhirClient that authenticates with a TLS client certificate and marks each request
 * with the same federation header that the key-based client sends.
 */
using Hl7.Fhir.Rest;
using System;
using System.Security.Cryptography.X509Certificates;

namespace quariria.fhir
{
    internal class BpFhirClientNash : BpFhirClient
    {
        public readonly X509Certificate _nashCertificate;

        internal BpFhirClientNash(string baseUri, X509Certificate nashCertificate) : base(baseUri)
        {
            _nashCertificate = nashCertificate;
            if (_nashCertificate == null) throw new InvalidOperationException("No certificate details set for the FHIR Directory Provider!");
        }

        internal override FhirClient GetFhirClient()
        {
            if (_nashCertificate == null) return null;
            FhirClient fhirClient = base.GetFhirClient();
            // The certificate is the handler's TLS client certificate; it is never sent as a header.
            _handler.ClientCertificates.Add(_nashCertificate);
            // This attaches to the handler made by the base call just above. Each further
            // GetFhirClient call builds a fresh handler, so the certificate and the header are
            // added once per client.
            _handler.OnBeforeRequest += (sender, e) =>
            {
                e.RawRequest.Headers.Add("x-federation", "true");
            };
            return fhirClient;
        }
    }
}
