/*
 * Builds the provider search result list from a FHIR search Bundle. Each matched PractitionerRole
 * is joined with the included Practitioner, Location, Endpoint and Organization resources by id,
 * and becomes one FhirProvider row. The list also keeps the server's total match count and defines
 * the five grid columns that show the rows.
 */
using System.Linq;
using quariria.model;
using Hl7.Fhir.Model;

namespace quariria.fhir
{
    public class FhirProviders : DataList
    {
        public FhirProviders(DataItem owner) : base(owner)
        {
        }

        public int TotalRecords { get; private set; }

        /// <summary>
        /// ColumnNames, ColumnWidths and ColumnTypes are parallel five-entry arrays matched by
        /// index, so adding a column means changing all three; columnMode is ignored.
        /// </summary>
        public override string[] ColumnNames(int columnMode) => new[] { "Linked", "Name", "Type & Provider ID", "Facility & Address", "Secure messaging available" };
        public override int[] ColumnWidths(int columnMode) => new[] { 50, 300, 300, 500, 70 };
        public override ColumnType[] ColumnTypes(int columnMode) => new[] { ColumnType.Image, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.CheckBox };

        internal static class Factory
        {
            internal static FhirProviders Map(Bundle bundle)
            {
                // The list is created with no owner.
                var returnValue = new FhirProviders(null);

                // Only entries with search mode Match become rows. Cast throws if any of them is
                // not a PractitionerRole.
                var practitionerRoles = bundle.Entry
                    .Where(e => e.Search.Mode == Bundle.SearchEntryMode.Match)
                    .Select(e => e.Resource)
                    .Cast<PractitionerRole>(); // Hl7.Fhir.Model.PractitionerRole

                // Included resources are filtered by type and deduplicated by Id, keeping the
                // first. These queries are deferred, so they are re-run for each lookup in the
                // loop below.
                var practitioners = bundle.Entry.Where(e => e.Search.Mode == Bundle.SearchEntryMode.Include)
                    .Select(e => e.Resource)
                    .OfType<Practitioner>() // Resource type also contains Bundle and Practitioner
                    .GroupBy(e => e.Id)
                    .Select(g => g.First());

                var locations = bundle.Entry.Where(e => e.Search.Mode == Bundle.SearchEntryMode.Include)
                    .Select(e => e.Resource)
                    .OfType<Location>() // Resource type also contains Bundle and Location
                    .GroupBy(e => e.Id)
                    .Select(g => g.First());

                var endpoints = bundle.Entry.Where(e => e.Search.Mode == Bundle.SearchEntryMode.Include)
                    .Select(e => e.Resource)
                    .OfType<Endpoint>() // Resource type also contains Bundle and Endpoint
                    .GroupBy(e => e.Id)
                    .Select(g => g.First());

                var organizations = bundle.Entry.Where(e => e.Search.Mode == Bundle.SearchEntryMode.Include)
                    .Select(e => e.Resource)
                    .OfType<Organization>() // Resource type also contains Bundle and Organization
                    .GroupBy(e => e.Id)
                    .Select(g => g.First());

                // Bundle.Total is the server's count of all matches, which can exceed the entries
                // in this page; it is 0 when absent.
                returnValue.TotalRecords = bundle.Total ?? 0;

                foreach (var practitionerRole in practitionerRoles)
                {
                    // Ids are the relative reference with the type prefix removed, e.g.
                    // "Practitioner/123" gives "123".
                    var practitionerId = practitionerRole.Practitioner.Reference.Replace("Practitioner/", "");
                    // Only the first location and the first endpoint of a role are used; the id is
                    // null when the role has none.
                    var locationId = practitionerRole.Location.FirstOrDefault()?.Reference.Replace("Location/", "");
                    var endpointId = practitionerRole.Endpoint.FirstOrDefault()?.Reference.Replace("Endpoint/", "");

                    var practitioner = practitioners.Where(x => x.Id == practitionerId)?.FirstOrDefault();
                    var location = locations.Where(x => x.Id == locationId)?.FirstOrDefault();

                    // Use location's managingOrganizationId 
                    // but if empty, use role/organisation, for HHS
                    var organizationId = location?.ManagingOrganization?.Reference?.Replace("Organization/", "") ?? practitionerRole.Organization?.Reference.Replace("Organization/", "");
                    // The organization falls back to the role's own organization only when the
                    // location, its managing organization or that reference is null.
                    var organization = organizations.FirstOrDefault(x => x.Id == organizationId);

                    var endpoint = endpoints.Where(x => x.Id == endpointId)?.FirstOrDefault();

                    // Each role yields exactly one row, in bundle order, even when its related
                    // resources were not found.
                    returnValue.Add(FhirProvider.Factory.Map(practitionerRole, practitioner, location, endpoint, organization));
                }

                return returnValue;
            }
        }
    }
}
