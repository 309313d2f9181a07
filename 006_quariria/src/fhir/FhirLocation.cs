/*
 * Describes one provider site: its address, the managing organization's name and an HPI-O
 * identifier, all taken from the same Location and Organization pair.
 */
using Hl7.Fhir.Model;

namespace quariria.fhir
{
    public sealed class FhirLocation
    {
        private readonly Organization _organization;

        private FhirLocation(FhirAddress fhirAddress, Organization organization)
        {
            Address = fhirAddress;
            _organization = organization;
        }
        public FhirAddress Address { get; }
        /// <summary>
        /// This is the location's name when a location exists, otherwise the organization's,
        /// because the address is built from whichever resource was chosen.
        /// </summary>
        public string LocationName => Address?.Name;
        public string ManagingOrganisationName => _organization?.Name;
        public string Hpio { get; private set; }

        internal static class Factory
        {
            internal static FhirLocation Map(Location location, Organization organization)
            {
                // Hpio takes the first identifier typed "HPI-O" on the location, then on the
                // organization, and otherwise an empty string.
                return new FhirLocation(
                   FhirAddress.Factory.Map(location, organization),
                   organization)
                {
                    Hpio = location?.Identifier?.Find(i => i.Type?.Text == "HPI-O")?.Value
                    ?? organization?.Identifier?.Find(i => i.Type?.Text == "HPI-O")?.Value
                    ?? ""
                };
            }
        }
    }
}
