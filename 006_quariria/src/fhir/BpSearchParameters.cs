/*
 * Builds the FHIR search parameters for finding active practitioner roles by name, SNOMED
 * specialty, provider number or hpiiNumber. DefaultParams adds whichever filters were supplied,
 * plus the active flag and four includes. The two subclasses add paging in the form each server
 * expects, and one of them also renames the specialty filter.
 */
using System;

using Hl7.Fhir.Rest;

namespace quariria.fhir
{
    internal abstract class BpSearchParameters
    {
        internal virtual SearchParams DefaultParams(string searchName, long specialtySnomed, string providerNumber, string hpiiNumber)
        {
            // At least one of the name, provider number or hpiiNumber must be given; a specialty
            // on its own is rejected.
            if (string.IsNullOrEmpty(searchName) && string.IsNullOrEmpty(providerNumber) && string.IsNullOrEmpty(hpiiNumber))
            {
                throw new ArgumentNullException("Invalid or empty search term");
            }

            var searchParam = new SearchParams();
            if (!string.IsNullOrEmpty(searchName))
            {
                searchParam.Parameters.Add(new Tuple<string, string>("practitioner.name", searchName));
            }

            // A zero or negative code adds no role filter.
            if (specialtySnomed > 0)
            {
                searchParam.Parameters.Add(new Tuple<string, string>("role", $"http://snomed.info/sct|{specialtySnomed}"));
            }

            if (!string.IsNullOrEmpty(providerNumber))
            {
                searchParam.Parameters.Add(new Tuple<string, string>("identifier", "http://ns.electronichealth.net.au/id/medicare-provider-number|" + providerNumber));
            }

            if (!string.IsNullOrEmpty(hpiiNumber))
            {
                searchParam.Parameters.Add(new Tuple<string, string>("practitioner.identifier", "http://ns.electronichealth.net.au/id/hi/hpii/1.0|" + hpiiNumber));
            }

            // Every search is limited to active roles, whatever else is given.
            searchParam.Parameters.Add(new Tuple<string, string>("active", "true"));

            // Each include asks the server to return the referenced practitioner, location,
            // endpoint and organization along with each role.
            foreach (var include in DefaultIncludes())
            {
                searchParam.Include(include);
            }

            return searchParam;
        }

        internal abstract SearchParams All(string searchName, int page, int pageSize, long specialtySnomed, string providerNumber, string hpiiNumber);

        protected internal string[] DefaultIncludes() => new[]
                                                             {
                                                                 "PractitionerRole:practitioner", 
                                                                 "PractitionerRole:location", 
                                                                 "PractitionerRole:endpoint", 
                                                                 "PractitionerRole:organization"
                                                             };
    }

    /// <summary>
    /// Sends paging as size and page, with the page number passed unchanged, and renames the role
    /// filter.
    /// </summary>
    class HealthlinkParameters : BpSearchParameters
    {
        internal override SearchParams All(string searchName, int page, int pageSize, long specialtySnomed, string providerNumber, string hpiiNumber)
        {
            var searchParams = DefaultParams(searchName, specialtySnomed, providerNumber, hpiiNumber);
            searchParams.Parameters.Add(new Tuple<string, string>("size", pageSize.ToString()));
            searchParams.Parameters.Add(new Tuple<string, string>("page", page.ToString()));

            var replaceRoleSearchWithSpecialty = new Func<SearchParams>(() =>
            {
                // Only the first role parameter is renamed. It keeps its position and its
                // system|code value, so role=...|{code} becomes specialty=...|{code}.
                for (var i = 0; i < searchParams.Parameters.Count; i++)
                {
                    //this is because clinical search doesn't understand PractitionerRole.role (name conflict)
                    if (searchParams.Parameters[i].Item1.Equals("role", StringComparison.OrdinalIgnoreCase))
                    {
                        searchParams.Parameters[i] = new Tuple<string, string>("specialty", searchParams.Parameters[i].Item2);
                        break;
                    }
                }

                return searchParams;
            });

            // The lambda is invoked at once, so the returned parameters already carry the rename.
            return replaceRoleSearchWithSpecialty();
        }
    }

    /// <summary>
    /// Sends paging as _count and a one-based _page.
    /// </summary>
    class PageCountParameters : BpSearchParameters
    {
        internal override SearchParams All(string searchName, int page, int pageSize, long specialtySnomed, string providerNumber, string hpiiNumber)
        {
            var searchParams = DefaultParams(searchName, specialtySnomed, providerNumber, hpiiNumber);

            searchParams.Parameters.Add(new Tuple<string, string>("_count", pageSize.ToString()));
            // Page 0 sends no _page, which leaves the server on its first page; page 2 sends
            // _page=3.
            if (page > 0)
            {
                //conformance statement defines _page param should be indexed from 1
                searchParams.Parameters.Add(new Tuple<string, string>("_page", (page + 1).ToString()));
            }

            return searchParams;
        }
    }
}
