/*
 * Runs provider directory searches and ACC claim submissions against a given base URL and key, and
 * can host a local server for each service on a port until Enter is pressed. The client calls are
 * asynchronous and are waited on with Result. Failures therefore surface either as an
 * AggregateException or, for the claim API, in the client's error text.
 */
using System;
using System.IO;
using AccApiStandIn;
using FhirDirectory;
using Newtonsoft.Json.Linq;
using quariria.acc;
using quariria.fhir;

namespace Example
{
    // Part 006: search a FHIR provider directory; submit an ACC claim and read its cover status. Each has a
    // command that hosts its stand-in server (see README, Stand-ins) until Enter.
    internal static partial class Program
    {
        private static void AddQuaririaFhirAcc()
        {
            Add("fhir-search", "<base-url> <api-key> <name> [page from 0] [size]", a =>
            {
                // The practice settings keep the directory's key encrypted, and the client decrypts it per request.
                using (var directory = new Factory(a[0], quariria.helpers.Encryption.Encrypt(a[1])))
                {
                    FhirProviders providers;
                    try
                    {
                        // Page defaults to 0 and size to 20, so extra arguments 2 and 10 ask for
                        // the third page of ten.
                        providers = directory.FhirSearch(false, a[2], a.Length > 3 ? int.Parse(a[3]) : 0, a.Length > 4 ? int.Parse(a[4]) : 20).Result;
                    }
                    catch (AggregateException e)
                    {
                        // Result wraps the search's failure, so the inner exception carries the
                        // message worth showing.
                        Console.WriteLine("Search failed: " + e.InnerException.Message);
                        return 2;
                    }
                    foreach (FhirProvider provider in providers.List) Console.WriteLine(provider.ResourceId + "\t" + string.Join("\t", provider.ToStringArray(0)) + "\tHPI-I " + provider.Hpii);
                    // Both the number returned on this page and the total reported by the
                    // directory are printed.
                    Console.WriteLine(providers.Count + " of " + providers.TotalRecords + " provider(s)");
                    return 0;
                }
            });
            Add("fhir-directory", "<port> <api-key>", a =>
            {
                using (var server = new FhirDirectoryServer(int.Parse(a[0]), a[1]))
                {
                    Console.WriteLine("FHIR directory stand-in at " + server.BaseUrl + " (Enter stops)");
                    Console.ReadLine();
                }
                return 0;
            });
            Add("acc-claim", "<base-url ending in /> <api-key> <claim.json>", a =>
            {
                var claim = JObject.Parse(File.ReadAllText(a[2]));
                var acc = new AccApi();
                // The key and base URL go to SetApiSettings under the fixed name "ACC Claim API";
                // the usage asks for a trailing "/" on the URL.
                acc.SetApiSettings("ACC Claim API", a[1], a[0]);
                string answer = acc.SubmitClaimAsync(claim.ToString()).Result;
                // An empty error after submitting counts as success. Any error text stops the
                // command here with exit code 2, before the answer is parsed.
                if (acc.error != "")
                {
                    Console.WriteLine(acc.error);
                    return 2;
                }
                // The claim number comes from the submit answer, while the vendorId and providerId
                // for the summary are read from the claim file itself.
                string claimNumber = (string)JObject.Parse(answer)["claimNumber"];
                string status = acc.GetStatusfromClaimJson(acc.GetClaimSummary(claimNumber, (string)claim["vendorId"], (string)claim["providerId"]).Result);
                // An empty status is shown as no cover along with the client's error text; the
                // command still returns 0.
                Console.WriteLine("claim " + claimNumber + ": " + (status != "" ? status : "no cover: " + acc.error));
                if (!string.IsNullOrEmpty(acc.warning)) Console.WriteLine(acc.warning);
                return 0;
            });
            Add("acc-service", "<port> <api-key>", a =>
            {
                // The run's CA, server and client certificates go into the current user's stores while it runs.
                using (var certificates = new RunCertificates())
                {
                    // The certificates are installed before the server starts. Because of how the
                    // using blocks nest, the server is disposed before the certificates.
                    certificates.Install();
                    using (var server = new AccClaimsServer(int.Parse(a[0]), a[1], certificates))
                    {
                        Console.WriteLine("ACC claims stand-in at " + server.BaseUrl + " (Enter stops)");
                        Console.ReadLine();
                    }
                }
                return 0;
            });
        }
    }
}
