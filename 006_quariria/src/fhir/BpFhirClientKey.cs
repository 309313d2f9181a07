/*
 * Supplies a FhirClient that authenticates with an API key. The stored secret is decrypted for
 * every outgoing request and sent in a header together with a federation flag.
 */
using Hl7.Fhir.Rest;
using System;

namespace quariria.fhir
{
    internal class BpFhirClientKey : BpFhirClient
    {
        public readonly string _authenticationSecret;

        internal BpFhirClientKey(string baseUri, string authenticationSecret) : base(baseUri)
        {
            _authenticationSecret = authenticationSecret;
            if (string.IsNullOrWhiteSpace(authenticationSecret)) throw new InvalidOperationException("No authentication details set for the FHIR Directory Provider!");
        }
        internal override FhirClient GetFhirClient()
        {
            if (string.IsNullOrEmpty(_authenticationSecret)) return null;
            FhirClient fhirClient = base.GetFhirClient();
            // This is subscribed after the base call so that it lands on the new client's handler.
            // The field keeps the secret as stored, and it is decrypted per request.
            _handler.OnBeforeRequest += (sender, e) =>
            {
                e.RawRequest.Headers.Add("x-api-key", helpers.Encryption.Decrypt(_authenticationSecret));
                e.RawRequest.Headers.Add("x-federation", "true");
            };
            return fhirClient;
        }
    }
}
