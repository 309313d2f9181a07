/*
 * Represents one practitioner-in-role entry, built from a PractitionerRole and its matching
 * Practitioner, Location, Endpoint and Organization. Factory.Map reads names, phone, specialty and
 * identifiers from these resources. It hands the site and messaging parts to the FhirLocation and
 * FhirMessaging factories and keeps the role itself as JSON. ToStringArray then flattens a mapped
 * provider into five display columns.
 */
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using quariria.model;
using System.Linq;

namespace quariria.fhir
{
    public class FhirProvider : DataItem
    {
        public override string[] ToStringArray(int columnMode)
        {
            // The columns are, in order: the local-sync flag as "1" or "0", the display name,
            // specialty with provider number, the address name, line, city and postcode joined by
            // commas, and secure-messaging support as "1" or "0". The method relies on Location,
            // its Address and FhirMessaging being set, which Factory.Map does.
            return new string[] { IsSynchedWithLocal ? "1" : "0",
            DisplayName,
            GetTypeAndProviderID(Specialty, ProviderNumber),
            Location.Address.Name +","+ Location.Address.Line +","+ Location.Address.City+","+Location.Address.PostCode,
            FhirMessaging.DoesSupportSecureMessaging ? "1":"0"};
        }

        private string GetTypeAndProviderID(string specialty, string providerNumber)
        {
            // The separator appears only when both parts are present. For example, "Cardiology"
            // and "123" give "Cardiology - 123", "Cardiology" and "" give "Cardiology", and two
            // empty parts give "".
            return string.IsNullOrEmpty(specialty) || string.IsNullOrEmpty(providerNumber) ? specialty + providerNumber : specialty + " - " + providerNumber;
        }

        public string ResourceId { get; private set; }
        public string DisplayName { get; private set; }
        public string FirstNames { get; private set; }
        public string FamilyName { get; private set; }
        public string Title { get; private set; }
        public string Specialty { get; private set; }
        public string SpecialtySnomed { get; private set; }
        public string ProviderNumber { get; private set; }
        public string PhoneBusiness { get; private set; }
        public string JsonBlob { get; private set; }
        public FhirDateTime Updated { get; }
        /// <summary>
        /// This is the only publicly settable property, and Map leaves it false.
        /// </summary>
        public bool IsSynchedWithLocal { get; set; }
        public FhirMessaging FhirMessaging { get; private set; }
        public string Hpii { get; private set; }
        public FhirLocation Location { get; protected set; }
        public FhirProvider() { }
        internal static class Factory
        {
            internal static FhirProvider Map(PractitionerRole practitionerRole, Practitioner practitioner, Location location, Endpoint endpoint, Organization organization)
            {
                // DisplayName comes from the role's practitioner reference text, not from the
                // Practitioner resource. First names, family name and title come from that
                // resource's first HumanName, keeping only its first given name and first prefix.
                // The SNOMED code comes from the first specialty's first SNOMED CT coding. Missing
                // parts become empty strings, and FhirMessaging is built even when the endpoint is
                // null.
                return new FhirProvider()
                {
                    ResourceId = practitionerRole.Id,
                    DisplayName = practitionerRole.Practitioner?.Display ?? "",
                    FirstNames = practitioner?.Name.FirstOrDefault()?.Given.FirstOrDefault() ?? "",
                    FamilyName = practitioner?.Name.FirstOrDefault()?.Family ?? "",
                    Title = practitioner?.Name.FirstOrDefault()?.Prefix.FirstOrDefault() ?? "",
                    PhoneBusiness = practitionerRole.Telecom?.Find(i => i.System == ContactPoint.ContactPointSystem.Phone && i.Use == ContactPoint.ContactPointUse.Work)?.Value ?? "",
                    Specialty = practitionerRole.Specialty?.FirstOrDefault()?.Text ?? "",
                    SpecialtySnomed = practitionerRole.Specialty?.FirstOrDefault()?.Coding.Find(i => i.System == "http://snomed.info/sct")?.Code ?? "",
                    Location = FhirLocation.Factory.Map(location, organization),
                    ProviderNumber = GetProviderNumber(practitionerRole),
                    Hpii = GetHPII(practitionerRole, practitioner),
                    JsonBlob = practitionerRole.ToJson(),
                    FhirMessaging = FhirMessaging.Factory.Map(endpoint)
                };
            }

            internal static string GetProviderNumber(PractitionerRole practitionerRole)
            {
                // Either type text marks the provider number, and the first matching identifier
                // wins.
                return practitionerRole.Identifier.Find(i => i.Type?.Text == "MCN" || i.Type?.Text == "Medicare Provider Number")?.Value ?? "";
            }
            internal static string GetHPII(PractitionerRole practitionerRole, Practitioner practitioner)
            {
                // The role's own HPI-I is preferred, with the practitioner's as fallback and then
                // an empty string.
                return practitionerRole.Identifier.Find(i => i.Type?.Text == "HPI-I")?.Value
                ?? practitioner?.Identifier?.Find(i => i.Type?.Text == "HPI-I")?.Value
                ?? ""
                ;
            }
        }
    }
}
