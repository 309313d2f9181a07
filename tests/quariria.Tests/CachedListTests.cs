/*
 * Fills Users, MedicalProviders, HealthcareOrganisations and Titles in memory and checks lookup by
 * id and name, sorting, filtering, dirty tracking, soft deletes and expiry. SomeUsers builds a new
 * sorted set of three users each time it is called. The last tests cover the data-reader
 * extensions that turn column values into typed values, and the SQL text form of a date.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using lanvevel;
using quariria.healthidentifiers;
using quariria.model;
using quariria.setup;
using Xunit;

namespace quariria.Tests
{
    // The cached lists filled in memory the way their loaders fill them (Add, then the fields,
    // then Dirty = false), without the database.
    public class CachedListTests
    {
        public CachedListTests()
        {
            // xUnit creates a new instance for every test, so each test runs under the same fixed
            // culture whatever the machine's setting is.
            CultureInfo.CurrentCulture = new CultureInfo("en-AU");
        }

        private static Users SomeUsers()
        {
            var users = new Users(null);
            // Status 0 is what the Active filter picks, so ids 7 and 5 pass and id 3, with status
            // 1, does not.
            foreach (var (id, initials, surname, firstnames, status) in new[] {
                (7, "JS", "Smith", "Jan", (byte)0), (3, "AB", "Brown", "Alex", (byte)1), (5, "KS", "smithers", "Kim", (byte)0) })
            {
                User user = users.Add(id, initials);
                user.Initials = initials;
                user.Surname = surname;
                user.Firstnames = firstnames;
                user.Status = status;
                // Setting a field such as Name marks a user dirty, so the flag is cleared last to
                // leave the user as if freshly loaded.
                user.Dirty = false;
            }
            // After sorting, the order is ids 3, 7, 5, and the filters, IDList and Take(2) below
            // all keep that order.
            users.Sort();
            return users;
        }

        [Fact]
        public void UsersAreFoundSortedAndFiltered()
        {
            Users users = SomeUsers();

            Assert.Equal(new[] { "Brown Alex", "Smith Jan", "smithers Kim" }, users.List.Select(u => u.ToString()));
            Assert.Equal("Kim", users.FindById(5).Firstnames);
            Assert.Null(users.FindById(4));
            // Name lookup also matches initials regardless of case, so "ab" finds id 3.
            Assert.Same(users.FindById(3), users.FindByName<User>("ab"));

            DataList active = users.Filter("Status", "Active");
            Assert.Equal(new int?[] { 7, 5 }, active.List.Select(u => u.Id));
            // The filtered list holds the same objects and can be searched by id.
            Assert.Same(users.FindById(7), active.FindById<User>(7));

            // Text filters match the start of the field, whatever the case.
            Assert.Equal(new int?[] { 7, 5 }, users.Filter("Name", "SMITH").List.Select(u => u.Id));
            // "a" matches only the initials AB, and "mith" below matches nothing because a text
            // filter must match from the start of the field.
            Assert.Equal(new int?[] { 3 }, users.Filter("Initials", "a").List.Select(u => u.Id));
            Assert.Empty(users.Filter("Name", "mith").List);
            Assert.Null(users.Match("Name", "Jones"));

            // MedicalProviders.Load puts the medical providers' users in the list as they are.
            var providers = new MedicalProviders(null);
            // Take(2) passes ids 3 and 7, and the providers list hands back those same objects.
            providers.AddItems(users.List.Take(2));
            Assert.Same(users.FindById(7), providers.FindById(7));
            Assert.Same(users.FindById(3), providers.FindByName("AB"));
        }

        [Fact]
        public void HealthcareOrganisationWithNoNameStillFiltersByName()
        {
            var list = new HealthcareOrganisations(null);
            list.Add(1, "Ayr Hospital");
            // Add returns the new item, so its Name can be set to null in place, and Filter then
            // skips that item instead of failing.
            list.Add(2, "").Name = null;
            Assert.Equal(new int?[] { 1 }, list.Filter("Name", "ayr").List.Select(o => o.Id));
        }

        [Fact]
        public void IdListAndContainsFeedTheSqlFilters()
        {
            Users users = SomeUsers();

            // Ids follow list order, with a comma before and after each one, so every id appears
            // as ",id,", and an empty list gives a single comma.
            Assert.Equal(",3,7,5,", users.IDList);
            Assert.True(users.Contains(5));
            Assert.False(users.Contains(6));
            Assert.Equal(",", new Users(null).IDList);
        }

        [Fact]
        public void ItemsTrackChangesAndDeleteSoftly()
        {
            Users users = SomeUsers();
            User user = users.FindById(7);
            Assert.False(user.Dirty);

            user.Name = "changed";
            Assert.True(user.Dirty);
            Assert.Same(users, user.DataList);

            // Delete marks the status as Deleted but leaves the user in List.
            Assert.True(user.Delete());
            Assert.Equal(DataState.Deleted, user.Status);
            Assert.Contains(user, users.List);
        }

        [Fact]
        public void ListExpiresAfterItsTime()
        {
            var titles = new Titles(null) { LastLoaded = DateTime.Now };
            Assert.False(titles.Expired);

            // A list loaded now is fresh and one loaded six minutes ago has expired, so the time
            // limit lies between the two.
            titles.LastLoaded = DateTime.Now.AddMinutes(-6);
            Assert.True(titles.Expired);
        }

        [Fact]
        public void RowValuesConvertAndNullGivesTheDefault()
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("status", typeof(byte));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("updated", typeof(DateTime));
            table.Rows.Add(12, (byte)1, "Brown", new DateTime(2024, 3, 1));
            table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            using (var r = table.CreateDataReader())
            {
                r.Read();
                Assert.Equal(12, "id".to<int>(r));
                // to<T> is called from either the column name or the reader and converts the
                // stored type, so int 12 becomes long? 12 and byte 1 becomes true.
                Assert.Equal((long?)12, r.to<long?>("id"));
                Assert.True(r.to<bool>("status"));
                Assert.Equal("12", r.AsString("id"));
                r.Read();
                // DBNull becomes null for nullable and reference types, 0 for byte, and an empty
                // string through AsString.
                Assert.Null("id".to<int?>(r));
                Assert.Equal(0, r.to<byte>("status"));
                Assert.Null(r.to<string>("name"));
                Assert.Equal("", r.AsString("name"));
                Assert.Null(r.to<DateTime?>("updated"));
                // Column lookup ignores case, so "Updated" finds the updated column.
                Assert.True(r.HasColumn("Updated"));
                Assert.False(r.HasColumn("created"));
            }
        }

        [Fact]
        public void DatesGoIntoSqlTextInALanguageNeutralForm()
        {
            // The date is written as digits only in year-month-day order, with the time down to
            // milliseconds, so the text does not depend on the en-AU culture set above or on a
            // language setting.
            Assert.Equal("'20240301 14:05:09.000'", new DateTime(2024, 3, 1, 14, 5, 9).sql());
        }
    }
}
