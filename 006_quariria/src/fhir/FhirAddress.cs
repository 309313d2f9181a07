/*
 * Holds a flattened view of a provider site's address, built from either a FHIR Location or an
 * Organization. The nested Factory picks the source resource and the address within it. It then
 * copies the first address line, city, state, postcode, country and the work phone into plain
 * strings.
 */
using Hl7.Fhir.Model;
using System;
using System.Linq;

namespace quariria.fhir
{
    public class FhirAddress
    {
        public string Name { get; private set; }
        public string Line { get; private set; }
        public string City { get; private set; }
        public string State { get; private set; }
        public string PostCode { get; private set; }
        public string Country { get; private set; }
        public string Phone { get; private set; }
        public FhirAddress() { }
        public static class Factory
        {
            internal static FhirAddress Map(Location location, Organization organization)
            {
                // A non-null location wins even if it has no address, and the organization is then
                // not consulted. With neither resource, a bare FhirAddress is returned whose
                // properties are null rather than empty strings.
                if (location != null)
                {
                    return GetAddress(location.Address, location.Name, location.Telecom);
                }
                else if (organization != null)
                {
                    // For an organization the physical address is preferred, with the postal one
                    // as fallback. With neither, address is null and every field except Name
                    // becomes an empty string.
                    Address address = organization.Address.Find(x => x.Type == Address.AddressType.Physical);
                    if (address == null)
                        address = organization.Address.Find(x => x.Type == Address.AddressType.Postal);
                    return GetAddress(address, organization.Name, organization.Telecom);
                }
                else return new FhirAddress();
            }

            private static FhirAddress GetAddress(Address address, string name, System.Collections.Generic.List<ContactPoint> telecom)
            {
                // Name is copied as given and may be null, while the other fields fall back to "".
                // Phone takes the first contact point that is both a phone and marked for work
                // use.
                return new FhirAddress()
                {
                    Name = name,
                    Line = address?.Line?.FirstOrDefault() ?? "",
                    City = address?.City ?? "",
                    State = address?.State ?? "",
                    PostCode = address?.PostalCode ?? "",
                    Country = address?.Country ?? "",
                    Phone = telecom?.Find(i => i.System == ContactPoint.ContactPointSystem.Phone && i.Use == ContactPoint.ContactPointUse.Work)?.Value ?? ""
                };
            }
        }
    }
}
