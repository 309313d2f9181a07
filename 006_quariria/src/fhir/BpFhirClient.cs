/*
 * Builds a FhirClient for one base URI that asks for JSON and parses leniently. Each call to
 * GetFhirClient makes a new client and replaces _handler with that client's message handler. A
 * subclass must therefore call the base method first and only then attach its credentials to
 * _handler.
 */
using Hl7.Fhir.Rest;
using Hl7.Fhir.Serialization;

namespace quariria.fhir
{
    internal abstract class BpFhirClient
    {
        public readonly string _baseUri;
        // The message handler of the client made last; subclasses add their credentials to it.
        protected HttpClientEventHandler _handler;

        internal BpFhirClient(string baseUri)
        {
            _baseUri = baseUri;
            // A null, empty or whitespace URI stops construction, so a client is never built
            // without an address.
            if (string.IsNullOrWhiteSpace(baseUri)) throw new System.ArgumentNullException("Base URI must be specified!");
        }
        internal virtual FhirClient GetFhirClient()
        {
            return NewClient();
        }

        private FhirClient NewClient()
        {
            _handler = new HttpClientEventHandler();
            return new FhirClient(_baseUri, new FhirClientSettings
            {
                PreferredFormat = ResourceFormat.Json,
                ParserSettings = NewParsor()
            }, _handler);
        }
        private ParserSettings NewParsor()
        {
            // Unknown elements and unrecognized enum codes in server responses do not make the
            // parse fail.
            return new ParserSettings()
            {
                AcceptUnknownMembers = true,
                AllowUnrecognizedEnums = true
            };
        }
    }
}
