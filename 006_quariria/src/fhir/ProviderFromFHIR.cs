/*
 * Turns a directory provider record into a local Provider, creating or linking the practice
 * facility, town and street, and setting the secure-messaging fields. MapToVipProvider first fills
 * names, type and numbers. It builds the practice only for a complete address, resolving the town
 * and street through AddressChecking and then finding or creating the facility and writing its
 * town and street to the database. Messaging fields are set only when the record supports secure
 * messaging and a matching message format is found in the database. Other public helpers turn
 * endpoint JSON into caret-separated triplets, parse street lines and store the raw provider JSON
 * against a provider id.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using quariria.core;
using quariria.fin.orgs;
using quariria.helpers;
using quariria.setup;
using quariria.viewinterfaces;
using lanvevel;
using Hl7.Fhir.Model;
using Location = Hl7.Fhir.Model.Location;

namespace quariria.fhir
{
    public static class ProviderFromFHIR
    {
        /// <summary>
        /// Map values from an FHIR Provider object onto an existing VIP <c>Provider</c>
        /// This will be a new record if the properties are all empty, or an edit to an existing provider
        /// if properties are populated
        /// </summary>
        public static Provider MapToVipProvider(FhirProvider fhirProvider, bool mapHpi, Provider providerEdit = null)
        {
            // A given providerEdit is changed in place and returned, so the caller's object
            // carries the new values.
            var provider = providerEdit ?? new Provider();

            PopulateProvider(provider, fhirProvider, mapHpi);

            // Runs after PopulateProvider and may return without touching anything, so an edited
            // provider then keeps its earlier communication settings.
            SetProviderComms(provider, fhirProvider);

            return provider;
        }

        private static void PopulateProvider(this Provider provider, FhirProvider fhirProvider, bool mapHpi)
        {
            // The practice is built only when name, line, city and postcode are all non-blank. An
            // address whose country is Australia must also have a state, so "Australia" with no
            // state skips it. When skipped, an edited provider keeps its earlier Practice.
            if (fhirProvider.Location.Address != null && 
                !String.IsNullOrWhiteSpace(fhirProvider.Location.Address.Name) &&
                !String.IsNullOrWhiteSpace(fhirProvider.Location.Address.Line) &&
                !String.IsNullOrWhiteSpace(fhirProvider.Location.Address.City) &&
                !String.IsNullOrWhiteSpace(fhirProvider.Location.Address.PostCode) &&
                (String.IsNullOrWhiteSpace(fhirProvider.Location.Address.Country) || !fhirProvider.Location.Address.Country.Equals("australia", StringComparison.OrdinalIgnoreCase)
                || !String.IsNullOrWhiteSpace(fhirProvider.Location.Address.State)))
            {
                provider.Practice = ExtractPractice( fhirProvider, mapHpi );
            }
            // These overwrite existing values even when the directory has none: a missing title is
            // looked up as "", and a null first name becomes "".
            provider.Title = Titles.All.FindByName(fhirProvider.Title ?? "");
            provider.Firstnames = fhirProvider.FirstNames ?? "";
            provider.Surname = fhirProvider.FamilyName;
            provider.ProviderNumber = fhirProvider.ProviderNumber;
            provider.FHIRDirectoryID = fhirProvider.ResourceId;
            // Stamped with local time, not UTC.
            provider.FHIRLastUpdated = DateTime.Now;
            provider.ProviderType = MapProviderType(fhirProvider);
            provider.Business = fhirProvider.PhoneBusiness;
            // When mapHpi is false the HPI number is set to null, which also clears it on an
            // edited provider.
            provider.ProviderHPINumber = mapHpi ? FormatHpi( fhirProvider.Hpii ) : null;
        }

        /// <summary>
        /// Groups an unformatted number of more than 14 characters with hyphens; each Insert index
        /// counts the hyphens already added. "1234567890123456" becomes "1234-5678-9012-3456".
        /// Values that are blank, 14 characters or shorter, or already hyphenated are returned
        /// unchanged.
        /// </summary>
        private static string FormatHpi( string hpiString )
        {
            return !String.IsNullOrWhiteSpace(hpiString) && hpiString.Length > 14 && !hpiString.Contains("-")
                ? hpiString
                    .Insert(4, "-")
                    .Insert(9, "-")
                    .Insert(14, "-")
                : hpiString;
        }

        private static Facility ExtractPractice(FhirProvider fhirProvider, bool mapHpi )
        {
            var town = ExtractTown(fhirProvider);
            // A town or street that could not be resolved (Id below 1) means no practice, and no
            // facility is created or updated.
            if (town == null || town.Id < 1)
            {
                return null;
            }

            var street = ExtractStreet(fhirProvider.Location.Address.Line);
            if (street == null || street.Id < 1)
            {
                return null;
            }

            street.Town = town;
            // The street's Id is replaced by the database lookup of this street name within the
            // resolved town.
            street.Id = AddressChecking.CheckStreetInTown(street.Name, town.Id);

            // The facility HPI-O follows the same mapHpi switch as the provider's HPI.
            var hpioString = mapHpi ? FormatHpi( fhirProvider.Location.Hpio ) : null;

            // This step may insert a facility and update its stored town and street. A null result
            // is passed on as no practice.
            var facility = ExtractFacility(fhirProvider.Location.Address.Name, town, street, hpioString);
            if (facility == null)
                return null;

            // These values are set on the facility object read back from the refreshed cache.
            facility.Town = town;
            facility.StreetName = street.Name;
            facility.StreetNumber = street.Numbers;
            facility.Phone = fhirProvider.Location.Address.Phone;
            facility.HPIONumber = hpioString;

            return facility;
        }

        private static ProviderType MapProviderType(FhirProvider fhirProvider)
        {
            // Returns null, which clears the type on an edited provider, when neither a specialty
            // name nor a SNOMED code is given.
            if (String.IsNullOrWhiteSpace(fhirProvider.Specialty) && String.IsNullOrWhiteSpace(fhirProvider.SpecialtySnomed))
            {
                return null;
            }
            // Provider type does not have to be recognised by VIP
            return ProviderTypes.All.FindBySnomedOrName(fhirProvider.SpecialtySnomed, fhirProvider.Specialty, true);
        }

        private static void SetProviderComms(this Provider provider, FhirProvider fhirProvider)
        {
            // When secure messaging is not supported, none of the provider's communication fields
            // are changed.
            if( fhirProvider.FhirMessaging.DoesSupportSecureMessaging == false )
                return;

            var messageTypeId = GetMessageType();
            // A result of 0 means no format matched. Because this returns before any field is set,
            // the RSD settings are written either all together or not at all.
            if (messageTypeId < 1)
            {
                return;
            }

            // Item2 of the receiving-facility triplet is the mailbox, and Item3 was used above to
            // pick the message format.
            provider.RSDMailBox = fhirProvider.FhirMessaging.ReceivingFacility.Item2;
            provider.PreferredCommunication = PreferredCommunication.RSD;
            provider.MessageTypeId = messageTypeId;
            provider.FhirEndpoint = fhirProvider.FhirMessaging.EndpointAsJson;

            // Runs the GetRSDFormats procedure for the current country and checks every row. A row
            // matches when MessageType equals RSDMessageName() and UniversalIdType equals the
            // facility's Item3, ignoring case. The last matching row wins, and the result is 0
            // when none match.
            int GetMessageType()
            {
                var returnValue = 0;

                DatabaseExtensions.Execute( "[dbo].[GetRSDFormats]"
                    , r =>
                    {
                        if (string.Equals(DatabaseExtensions.AsString("MessageType", r), RSDMessageName(), StringComparison.OrdinalIgnoreCase)
                            && string.Equals(DatabaseExtensions.AsString("UniversalIdType", r), fhirProvider.FhirMessaging.ReceivingFacility.Item3, StringComparison.OrdinalIgnoreCase))
                        {
                            returnValue = DatabaseExtensions.to<int>("MSGTYPEID", r);
                        }
                    }
                    , DatabaseExtensions.Varchar("@country", Statics.Property.Get("{CURRENTCOUNTRY}")));

                return returnValue;
            }

            // Level 1 profiles choose the "RSD SMD HL7 2.4" format name. All other profiles choose
            // "RSD AustralianSMD-HL7".
            string RSDMessageName() => fhirProvider.FhirMessaging.IsProfileLevel1 ? "RSD SMD HL7 2.4" : "RSD AustralianSMD-HL7";
        }

        /// <summary>
        /// Parses endpoint JSON and joins the receiving application's three parts with "^", e.g.
        /// ("A","B","C") gives "A^B^C". If parsing gives null, or all three parts are null or
        /// empty, the text is "^^" and null is returned. A partial triplet such as "^B^" is
        /// returned as is.
        /// </summary>
        public static string FhirReceivingApplicationData(string endpointJson)
        {
            var fhirMessage = FhirMessaging.Factory.Map( endpointJson );
            var fhirReceivingApplication = fhirMessage?.ReceivingApplication.Item1 + "^" + fhirMessage?.ReceivingApplication.Item2 + "^" + fhirMessage?.ReceivingApplication.Item3;

            return fhirReceivingApplication != "^^" ? fhirReceivingApplication : null;
        }

        /// <summary>
        /// Works like FhirReceivingApplicationData, but for the receiving facility triplet.
        /// </summary>
        public static string FhirReceivingFacilityData(string endpointJson)
        {
            var fhirMessage = FhirMessaging.Factory.Map( endpointJson );
            var fhirReceivingFacility = fhirMessage?.ReceivingFacility.Item1 + "^" + fhirMessage?.ReceivingFacility.Item2 + "^" + fhirMessage?.ReceivingFacility.Item3;

            return fhirReceivingFacility != "^^" ? fhirReceivingFacility : null;
        }


        /// <summary>
        /// Returns an unpopulated Town when the address is missing or incomplete, and
        /// ExtractPractice then rejects it by its Id. The completeness rule is the one
        /// PopulateProvider uses, without the name and line.
        /// </summary>
        private static Town ExtractTown(FhirProvider fhirProvider)
        {
            var returnValue = new Town();

            //Town is mandatory
            if (fhirProvider.Location.Address == null)
                return returnValue;

            if (!String.IsNullOrWhiteSpace(fhirProvider.Location.Address.City) &&
                !String.IsNullOrWhiteSpace(fhirProvider.Location.Address.PostCode) &&
                (String.IsNullOrWhiteSpace(fhirProvider.Location.Address.Country) || !fhirProvider.Location.Address.Country.Equals("australia", StringComparison.OrdinalIgnoreCase)
                || !String.IsNullOrWhiteSpace(fhirProvider.Location.Address.State)))
            {
                // is AU
                if (string.Equals(fhirProvider.Location.Address.Country, "australia", StringComparison.OrdinalIgnoreCase))
                {
                    // use as town name for AU
                    returnValue.Name = fhirProvider.Location.Address.City;
                }
                else
                {
                    // not AU
                    returnValue.City = fhirProvider.Location.Address.City;
                }

                returnValue.Postcode = fhirProvider.Location.Address.PostCode;
                // A missing state is stored as "".
                returnValue.State = fhirProvider.Location.Address.State ?? "";
                returnValue.Country = Countries.All.FindByName(fhirProvider.Location.Address.Country);

                // For Australian addresses the city goes to Name, and for others to City; the
                // other field stays unset. The lookup result becomes the Id that ExtractPractice
                // checks.
                returnValue.Id = AddressChecking.CheckTown( returnValue.Name, returnValue.City, returnValue.State, returnValue.Postcode, returnValue.Country?.Abbrev );
            }

            return returnValue;
        }

        /// <summary>
        /// Splits an address line into leading number words and a street name and does not set Id.
        /// "12 Smith Street" gives Numbers "12" and Name "Smith Street". A blank line returns a
        /// Street whose Numbers and Name are not set.
        /// </summary>
        public static Street ExtractStreet(string locationAddressLine)
        {
            var returnValue = new Street();

            if (String.IsNullOrWhiteSpace(locationAddressLine))
                return returnValue;

            returnValue.Numbers = "";
            returnValue.Name = "";

            // Some FHIRAddresses use commas between all 4/5 parts, instead of spaces
            // so treat commas as a space
            bool part0HasDigit = false, part1HasDigit = false, part2HasDigit = false, part3HasDigit = false, part4HasDigit = false;
            string[] strSplit;
            // With commas, both commas and spaces separate words and empty pieces are dropped.
            // Without commas the line is split on single spaces only, so a double space yields an
            // empty word with no digit.
            if (locationAddressLine.Contains(","))
            {
                var locationAddressLineSpaced = locationAddressLine.Replace(",", " ");
                strSplit = locationAddressLineSpaced.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                strSplit = locationAddressLine.Split(' ');
            }

            // look for numbers in the items
            if (strSplit.Length >= 1)
            {
                // Only the first five words are checked for digits, and only they can reach
                // Numbers or Name. Later words are dropped.
                strSplit[0] = strSplit[0].Trim();
                foreach (var ch in strSplit[0])
                {
                    if (char.IsDigit(ch))
                    {
                        part0HasDigit = true;
                        break;
                    }
                }
            }

            if (strSplit.Length >= 2)
            {
                strSplit[1] = strSplit[1].Trim();
                foreach (var ch in strSplit[1])
                {
                    if (char.IsDigit(ch))
                    {
                        part1HasDigit = true;
                        break;
                    }
                }
            }

            if (strSplit.Length >= 3)
            {
                strSplit[2] = strSplit[2].Trim();
                foreach (var ch in strSplit[2])
                {
                    if (char.IsDigit(ch))
                    {
                        part2HasDigit = true;
                        break;
                    }
                }
            }

            if (strSplit.Length >= 4)
            {
                strSplit[3] = strSplit[3].Trim();
                foreach (var ch in strSplit[3])
                {
                    if (char.IsDigit(ch))
                    {
                        part3HasDigit = true;
                        break;
                    }
                }
            }

            if (strSplit.Length >= 5)
            {
                strSplit[4] = strSplit[4].Trim();
                foreach (var ch in strSplit[4])
                {
                    if (char.IsDigit(ch))
                    {
                        part4HasDigit = true;
                        break;
                    }
                }
            }

            // create name and numberstring based on digit found
            // a space was striped out by the split
            if (part0HasDigit)
            {
                // Each later digit-bearing word overwrites Numbers, so Numbers runs from the first
                // word to the last digit-bearing word among the first five. "Unit 3, 12 Smith
                // Street" splits into Unit|3|12|Smith|Street, giving Numbers "Unit 3 12".
                returnValue.Numbers = strSplit[0];
            }

            if (part1HasDigit)
            {
                returnValue.Numbers = strSplit[0] + " " + strSplit[1];
            }

            if (part2HasDigit)
            {
                returnValue.Numbers = strSplit[0] + " " + strSplit[1] + " " + strSplit[2];
            }

            if (part3HasDigit)
            {
                returnValue.Numbers = strSplit[0] + " " + strSplit[1] + " " + strSplit[2] + " " + strSplit[3];
            }

            if (part4HasDigit)
            {
                returnValue.Numbers = strSplit[0] + " " + strSplit[1] + " " + strSplit[2] + " " + strSplit[3] + " " + strSplit[4];
            }

            // Each length block overwrites Name with the words after the last digit-bearing word,
            // up to the fifth word. In the example above, word 2 has a digit and the line has five
            // words, so Name is "Smith Street". If that last digit word is the final word, Name is
            // "".
            if (strSplit.Length >= 1)
            {
                returnValue.Name = part0HasDigit ? "" : strSplit[0];
            }

            if (strSplit.Length >= 2)
            {
                if (part0HasDigit)
                {
                    returnValue.Name = strSplit[1];
                }

                if (part1HasDigit)
                {
                    returnValue.Name = "";
                }

                if (!part0HasDigit && !part1HasDigit && !part2HasDigit)
                {
                    // With no digit in the checked words, the whole name is the words joined, e.g.
                    // "Main Road" gives Name "Main Road" and Numbers "".
                    returnValue.Name = strSplit[0] + " " + strSplit[1];
                    returnValue.Name = returnValue.Name.Trim();
                }
            }

            if (strSplit.Length >= 3)
            {
                if (part0HasDigit)
                {
                    returnValue.Name = strSplit[1] + " " + strSplit[2];
                }

                if (part1HasDigit)
                {
                    returnValue.Name = strSplit[2];
                }

                if (part2HasDigit)
                {
                    returnValue.Name = "";
                }

                if (!part0HasDigit && !part1HasDigit && !part2HasDigit)
                {
                    returnValue.Name = strSplit[0] + " " + strSplit[1] + " " + strSplit[2];
                    returnValue.Name = returnValue.Name.Trim();
                }
            }

            if (strSplit.Length >= 4)
            {
                if (part0HasDigit)
                {
                    returnValue.Name = strSplit[1] + " " + strSplit[2] + " " + strSplit[3];
                }

                if (part1HasDigit)
                {
                    returnValue.Name = strSplit[2] + " " + strSplit[3];
                }

                if (part2HasDigit)
                {
                    returnValue.Name = strSplit[3];
                }

                if (part3HasDigit)
                {
                    returnValue.Name = "";
                }

                if (!part0HasDigit && !part1HasDigit && !part2HasDigit && !part3HasDigit)
                {
                    returnValue.Name = strSplit[0] + " " + strSplit[1] + " " + strSplit[2] + " " + strSplit[3];
                    returnValue.Name = returnValue.Name.Trim();
                }
            }

            if (strSplit.Length >= 5)
            {
                if (part0HasDigit)
                {
                    returnValue.Name = strSplit[1] + " " + strSplit[2] + " " + strSplit[3] + " " + strSplit[4];
                }

                if (part1HasDigit)
                {
                    returnValue.Name = strSplit[2] + " " + strSplit[3] + " " + strSplit[4];
                }

                if (part2HasDigit)
                {
                    returnValue.Name = strSplit[3] + " " + strSplit[4];
                }

                if (part3HasDigit)
                {
                    returnValue.Name = strSplit[4];
                }

                if (part4HasDigit)
                {
                    returnValue.Name = "";
                }

                if (!part0HasDigit && !part1HasDigit && !part2HasDigit && !part3HasDigit && !part4HasDigit)
                {
                    // A line of six or more words with no digits keeps only its first five words
                    // as the name.
                    returnValue.Name = strSplit[0] + " " + strSplit[1] + " " + strSplit[2] + " " + strSplit[3] + " " + strSplit[4];
                    returnValue.Name = returnValue.Name.Trim();
                }
            }

            /*
             * Usually the first word or words are the street number/ letter/ unit no/ route no
             * so select away all words before that
             */
            return returnValue;

        }

        /// <summary>
        /// Finds the facility by name, or creates it through FacilityCreate. Then, if the street
        /// has a name, writes the town and street onto that facility's master row. Returns null
        /// when creation returns 0 or the update result is below 1.
        /// </summary>
        private static Facility ExtractFacility(string locationAddressName, Town town, Street street, string hpio)
        {
            int masterId = 0;
            var location = Facilities.All.FindByName(locationAddressName);
            if (location == null)
            {
                masterId = FacilityCreate(locationAddressName, hpio);
                if (masterId == 0)
                    return null;
            }
            else
                masterId = location.Id.Value;

            // An empty street name, for example a line of only numbers, skips the address update
            // but still returns the facility.
            if (street.Name != "")
            {
                var result = MasterSetTown(town.Id.Value, masterId, street.Numbers, street.Name);
                if (result < 1)
                {
                    return null;
                }
            }

            // The cache is refreshed before the name lookup so that a facility inserted above can
            // be found.
            Facilities.All.Refresh(); //Just in case we have written a new Location to the database
            return Facilities.All.FindByName(locationAddressName);
        }



        /// <summary>
        /// Runs CreateOrganisationWithName for a "Facility" role with the current user and the
        /// HPI-O. The scalar result is taken as the new master id, and ExtractFacility treats 0 as
        /// failure.
        /// </summary>
        private static int FacilityCreate(string locationAddressName, string hpio) => DatabaseExtensions.ExecuteScalar("dbo.CreateOrganisationWithName"
            , DatabaseExtensions.Varchar("@Name", locationAddressName)
            , DatabaseExtensions.Varchar("@role", "Facility")
            , DatabaseExtensions.NewParameter("@familyid", SqlDbType.Int, null, -1)
            , DatabaseExtensions.Varchar("@username", DatabaseConnector.UserName)
            , DatabaseExtensions.NewParameter("@pmasterid", SqlDbType.Int, 0, -1)
            , DatabaseExtensions.NewParameter("@facilityid", SqlDbType.Int, null, -1)
            , DatabaseExtensions.Varchar("@hpionumber",hpio)
            ).Value;

        /// <summary>
        /// Sets town id, street number and street name on the u_master row with this masterId.
        /// ExtractFacility treats a result below 1 as failure.
        /// </summary>
        public static int MasterSetTown(int townId, int masterId, string streetnum, string streetname)
        {
            const string sql = "update dbo.u_master set [FK_TOWN_TOWNID] = @townId, [streetnum] = @streetnum, [streetname] = @streetname where [masterId] = @masterId;";

            SqlParameter[] param = { DatabaseExtensions.NewParameter("@townId", SqlDbType.Int, townId, -1),
              DatabaseExtensions.NewParameter("@streetnum", SqlDbType.VarChar, streetnum,-1),
              DatabaseExtensions.NewParameter("@streetname", SqlDbType.VarChar, streetname,-1),
              DatabaseExtensions.NewParameter("@masterId", SqlDbType.Int, masterId, -1)
            };
            return DatabaseExtensions.Update(sql, param);
        }

        /// <summary>
        /// Each call inserts a new u_provFHIR row holding the provider's JSON for this provider id,
        /// with server time as created and updated and the current user as both creator and
        /// modifier. Earlier rows are not replaced.
        /// </summary>
        public static int ProviderJsonSave(FhirProvider fhirProvider, int providerId)
        {
            const string sql = @"insert into dbo.u_provFHIR  
                ([FK_PROVIDER_PROVIDERID], [json], [created], [updated], [modifier], [creator]) 
             values( 
                 @fk_provider_providerid, @json, getdate(), getdate(), @userM, @userC)";

            SqlParameter[] param = { DatabaseExtensions.NewParameter("@fk_provider_providerid", SqlDbType.Int, providerId, -1),
              DatabaseExtensions.Varchar("@json", fhirProvider.JsonBlob),
                DatabaseExtensions.Varchar("@userM", DatabaseConnector.UserName),
              DatabaseExtensions.Varchar("@userC", DatabaseConnector.UserName)
            };
            return DatabaseExtensions.Update(sql, param);
        }


    }
}
