/*
 * Turns free-text address parts into database ids. It reuses an existing town or street when the
 * cached lookup lists already hold one, and creates it otherwise. Each creation is followed by
 * refreshing the cached All lists, so the next lookup for the same values finds the new record
 * instead of creating a duplicate.
 */
using quariria.setup;

namespace quariria.helpers {
    using System;
    using dbx = lanvevel;

    public static class AddressChecking {
        public static int? CheckTown(string name, string city, string postCode) {
            Town town = Towns.All.FindByNameCityPostCode(name, city, postCode);

            if (town == null) {
                town = Towns.All.Add(null, name);
                town.City = city;
                town.Postcode = postCode;
                // The country comes from the abbreviation stored in the {CURRENTCOUNTRY} property,
                // unlike the overload below, which takes it as an argument.
                town.Country = setup.Countries.All.FindByAbbr(viewinterfaces.Statics.Property.Get("{CURRENTCOUNTRY}"));
                town.Save();
                Towns.All.Refresh();
            }

            return town.Id;
        }

        public static int? CheckTown(string name, string city, string state, string postCode, string countryAbbrev) {
            Town town = Towns.All.FindByNameCityStatePostCode(name, city, state, postCode);

            if (town == null) {
                town = Towns.All.Add(null, name);
                town.City = city;
                town.Postcode = postCode;
                town.State = state;
                town.Country = setup.Countries.All.FindByAbbr(countryAbbrev);
                town.Save();
                Towns.All.Refresh();
            }

            return town.Id;
        }

        public static int? CheckStreetInTown(string name, int? townId) {
            Street street = Streets.All.FindByNameAndTownId(name, townId);

            if (street == null) {
                int? streetId = null;

                // Inserts the street directly with status 0, the server's current date and the
                // connected user as creator; scope_identity returns the id generated by this
                // insert.
                dbx.DatabaseExtensions.with(@"
	                insert into dbo.u_street
                    (
		                [name], [fk_town_townid], [created], [status], [creator]
	                )
                    values
                    (
		                @name, @townid, getdate(), 0, @username
	                )
	                select scope_identity()
                ",
                    @"
	                    @name varchar(max), @townid int, @username varchar(max)                
                    ",
                    r => {
                        streetId = Convert.ToInt32(r.GetValue(0));
                    },
                    name, townId, dbx.DatabaseConnector.UserName);

                // Both caches are reloaded; if the insert returned no row, streetId stays null and
                // null is returned.
                Towns.All.Refresh();
                Streets.All.Refresh();

                return streetId;
            }

            return street.Id;
        }
    }
}
