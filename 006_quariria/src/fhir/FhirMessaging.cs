/*
 * Wraps a FHIR Endpoint and answers secure-messaging questions about it. The capability checks
 * search the endpoint's payload-type codings for five MDM delivery profile URIs and one level-1
 * referral profile. Receiving application and facility details come from two extensions on the
 * endpoint. EndpointAsJson serializes the endpoint, and Factory.Map(string) parses such JSON back
 * into a wrapper.
 */
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using quariria.helpers;
using System;
using System.Linq;

namespace quariria.fhir
{
    public sealed class FhirMessaging
    {
        private const string AU_URL = "http://hl7.org.au/fhir/StructureDefinition/au-receivingfacility";
        private const string AU_URL_RA = "http://hl7.org.au/fhir/StructureDefinition/au-receivingapplication";

        private const string MDMEREFERRAL = "http://ns.electronichealth.net.au/er/sc/deliver/hl7mdm/2012";
        private const string MDMDISCHARGE = "http://ns.electronichealth.net.au/ds/sc/deliver/hl7Mdm/2012";
        private const string MDMEVENTSUMM = "http://ns.electronichealth.net.au/es/sc/deliver/hl7Mdm/2012";
        private const string SHAREDHEALTH = "http://ns.electronichealth.net.au/shs/sc/deliver/hl7Mdm/2012";
        private const string SPECIALISTLTR = "http://ns.electronichealth.net.au/sl/sc/deliver/hl7Mdm/2012";
        private const string SIMPLIFIEDLEVEL1 = "http://ns.hl7.org.au/hl7v2/profiles/HL7AU-OO-REF-SIMPLIFIED-201706-L1";
        private readonly Endpoint _endpoint;

        private FhirMessaging(Endpoint endpoint)
        {
            _endpoint = endpoint;
        }
        /// <summary>
        /// This is null when the wrapper holds no endpoint.
        /// </summary>
        public string EndpointAsJson => _endpoint?.ToJson();
        /// <summary>
        /// True when any payload-type coding matches one of the MDM profiles or the level-1
        /// profile. A missing endpoint gives false.
        /// </summary>
        public bool DoesSupportSecureMessaging => IsMdmV2 || IsProfileLevel1;



        public (string NamespaceId, string UniversalId, string UniversalIdType) ReceivingApplication
        => ExtractEndpointFields(_endpoint?.GetExtension(AU_URL_RA));

        public (string NamespaceId, string UniversalId, string UniversalIdType) ReceivingFacility
            => ExtractEndpointFields(_endpoint?.GetExtension(AU_URL));

        /// <summary>
        /// Each tuple member is the string value of a named sub-extension. When the outer extension
        /// is absent, all three members are null.
        /// </summary>
        private static (string NamespaceId, string UniversalId, string UniversalIdType) ExtractEndpointFields(Extension extension)
            => (extension?.GetStringExtension("namespace-id"),
                extension?.GetStringExtension("universal-id"),
                extension?.GetStringExtension("universal-id-type"));

        public bool IsMdmV2
        {
            get
            {
                // Matching any single MDM profile is enough, and the codings are searched again
                // for each URI.
                return PayloadTypeHas(MDMEREFERRAL) || PayloadTypeHas(MDMDISCHARGE) || PayloadTypeHas(MDMEVENTSUMM) || PayloadTypeHas(SHAREDHEALTH) || PayloadTypeHas(SPECIALISTLTR);
            }
        }
        public bool IsProfileLevel1
        {
            get
            {
                return PayloadTypeHas(SIMPLIFIEDLEVEL1);
            }
        }
        private bool PayloadTypeHas(string value)
        {
            // Codes are compared with case ignored, so "hl7Mdm" and "hl7mdm" in the profile URIs
            // both match. A null Code is skipped as a non-match.
            return _endpoint?.PayloadType.Any(pType => pType.Coding.Any(code => string.Equals(code.Code, value, StringComparison.InvariantCultureIgnoreCase))) ?? false;
        }
        internal static class Factory
        {
            /// <summary>
            /// Always returns a wrapper, even for a null endpoint, so its properties can be queried
            /// without a null check.
            /// </summary>
            internal static FhirMessaging Map(Endpoint endpoint)
            {
                return new FhirMessaging(endpoint);
            }
            internal static FhirMessaging Map(string endpointJson)
            {
                try
                {
                    // Blank input gives null without logging. JSON that fails to parse as an
                    // Endpoint is logged in full and also gives null, so callers must handle a
                    // null result.
                    return string.IsNullOrWhiteSpace(endpointJson) ? null : new FhirMessaging(new FhirJsonParser().Parse<Endpoint>(endpointJson));
                }
                catch (Exception ex)
                {
                    DbLoggerFactory.GetLogger().LogMessage(ex.ToString());
                }
                return null;
            }
        }
    }
}
