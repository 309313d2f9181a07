using System;
using System.Linq;
using System.Threading.Tasks;
using FhirDirectory;
using quariria.fhir;
using quariria.helpers;
using Xunit;

namespace quariria.Tests
{
    public sealed class FhirDirectoryService : IDisposable
    {
        public FhirDirectoryService() => Server = new FhirDirectoryServer(AccService.FreePort(), "directory-key");

        public FhirDirectoryServer Server { get; }

        public void Dispose() => Server.Dispose();
    }

    // The directory search as the practice system makes it: the API key is kept encrypted in the settings.
    public class FhirTests : IClassFixture<FhirDirectoryService>
    {
        private readonly Factory _directory;
        private readonly string _url;

        public FhirTests(FhirDirectoryService service)
        {
            _url = service.Server.BaseUrl;
            _directory = new Factory(_url, Encryption.Encrypt("directory-key"));
        }

        [Fact]
        public async Task SearchByNameComesAPageAtATime()
        {
            // Active roles whose practitioner has a name starting "smith", three a page, pages counted from 0.
            FhirProviders first = await _directory.FhirSearch(false, "smith", 0, 3);
            FhirProviders second = await _directory.FhirSearch(false, "smith", 1, 3);

            Assert.Equal(4, first.TotalRecords);
            Assert.Equal(new[] { "role-1", "role-2", "role-3" }, first.List.Cast<FhirProvider>().Select(p => p.ResourceId));
            Assert.Equal(new[] { "role-6" }, second.List.Cast<FhirProvider>().Select(p => p.ResourceId));

            // The Healthlink form pages with size and page as given, and filters on the specialty.
            FhirProviders cardiology = await _directory.FhirSearch(true, "smith", 1, 2, 394579002);
            Assert.Equal(3, cardiology.TotalRecords);
            Assert.Equal(new[] { "role-6" }, cardiology.List.Cast<FhirProvider>().Select(p => p.ResourceId));
        }

        [Fact]
        public async Task ProviderIsLookedUpById()
        {
            FhirProvider provider = await _directory.FhirSearchById("role-3");

            Assert.Equal("Dr Carla Smith", provider.DisplayName);
            Assert.Equal("Cardiology", provider.Specialty);
            // "Medicare Provider Number" counts as the provider number, and the role's HPI-I wins over the practitioner's.
            Assert.Equal("2426623K", provider.ProviderNumber);
            Assert.Equal("8003610000067891", provider.Hpii);
            Assert.Equal("8003627500005678", provider.Location.Hpio);
            Assert.False(provider.FhirMessaging.DoesSupportSecureMessaging);
        }

        [Fact]
        public async Task SearchWithAWrongKeyIsRefused()
        {
            var directory = new Factory(_url, Encryption.Encrypt("another-key"));

            // The refusal is logged to the practice database before it is passed on, and no database is
            // named here, so the logging is what the caller sees.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => directory.FhirSearch(false, "smith"));
            Assert.Contains("connectionStrings", error.Message);
        }

        [Fact]
        public async Task BundleIsMappedIntoProvidersWithTheirLocationsAndEndpoints()
        {
            var providers = (await _directory.FhirSearch(false, "smith")).List.Cast<FhirProvider>().ToDictionary(p => p.ResourceId);

            FhirProvider anna = providers["role-1"];
            Assert.Equal(("Dr", "Anna", "Smith"), (anna.Title, anna.FirstNames, anna.FamilyName));
            Assert.Equal(("General practice", "394814009", "2426621B"), (anna.Specialty, anna.SpecialtySnomed, anna.ProviderNumber));
            Assert.Equal("07 4051 1010", anna.PhoneBusiness);
            Assert.Equal("8003610000012345", anna.Hpii);
            Assert.Equal(new[] { "0", "Dr Anna Smith", "General practice - 2426621B", "Harbour Medical Centre,12 Wharf Street,Cairns,4870", "1" }, anna.ToStringArray(0));
            Assert.Equal("07 4051 1001", anna.Location.Address.Phone);
            // The location has no HPI-O; its managing organisation's is taken.
            Assert.Equal("8003621566684455", anna.Location.Hpio);
            Assert.True(anna.FhirMessaging.IsMdmV2);
            Assert.Equal(("harbourmc", "hmc-0001", "AUSHICPR"), anna.FhirMessaging.ReceivingFacility);
            Assert.Equal("HMCMAIL^hmc.mail^L", ProviderFromFHIR.FhirReceivingApplicationData(anna.FhirMessaging.EndpointAsJson));

            Assert.True(providers["role-2"].FhirMessaging.IsProfileLevel1);

            // A role without a location is placed at its organisation's physical address.
            FhirLocation elsewhere = providers["role-6"].Location;
            Assert.Equal(("Riverside Specialists", "40 River Road", "Townsville", "QLD"), (elsewhere.LocationName, elsewhere.Address.Line, elsewhere.Address.City, elsewhere.Address.State));
            Assert.Equal("Riverside Specialists", elsewhere.ManagingOrganisationName);

            // A payload type coded with display text only is passed over.
            var textOnly = new Hl7.Fhir.Model.Endpoint();
            textOnly.PayloadType.Add(new Hl7.Fhir.Model.CodeableConcept { Coding = { new Hl7.Fhir.Model.Coding { Display = "text only" } } });
            Assert.False(FhirMessaging.Factory.Map(textOnly).DoesSupportSecureMessaging);
        }
    }
}
