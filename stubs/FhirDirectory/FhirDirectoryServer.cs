// Stand-in for a FHIR R4 provider directory (the outside directory server can't be had here). It serves
// plain HTTP on 127.0.0.1 only, on the port its caller names, over the small set of resources in
// directory.json (PractitionerRoles with their Practitioners, Locations, Endpoints and Organizations).
//   GET /PractitionerRole  a search; every request needs the x-api-key header with the caller's key (401
//                          otherwise). Filters: practitioner.name (starts a name part, any case), active,
//                          specialty (PractitionerRole.specialty), role (PractitionerRole.code), identifier,
//                          practitioner.identifier (tokens system|value), _id (comma list). _include of
//                          PractitionerRole:practitioner/location/endpoint/organization. Paging: _count with
//                          _page from 1, or size with page from 0 (10 a page when neither is given).
// It answers a searchset Bundle: total, the page's roles as search.mode match, and the resources they
// reference as search.mode include, each once.
namespace FhirDirectory
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;

    public sealed class FhirDirectoryServer : IDisposable
    {
        private static readonly string[] Includes = { "practitioner", "location", "endpoint", "organization" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _apiKey;
        private readonly Dictionary<string, JObject> _resources = new Dictionary<string, JObject>();
        private readonly List<JObject> _roles = new List<JObject>();

        public FhirDirectoryServer(int port, string apiKey)
        {
            _apiKey = apiKey;
            using (var stream = typeof(FhirDirectoryServer).Assembly.GetManifestResourceStream("directory.json"))
            using (var reader = new StreamReader(stream))
            {
                foreach (JObject resource in JObject.Parse(reader.ReadToEnd())["entry"].Select(e => e["resource"]))
                {
                    _resources[(string)resource["resourceType"] + "/" + (string)resource["id"]] = resource;
                    if ((string)resource["resourceType"] == "PractitionerRole") _roles.Add(resource);
                }
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Listen);
        }

        public string BaseUrl { get; }

        public void Dispose() => _listener.Close();

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is HttpListenerException || ex is InvalidOperationException)
                {
                    return;
                }
                var request = context.Request;
                int status = 200;
                JObject answer;
                if (request.Headers["x-api-key"] != _apiKey)
                {
                    status = 401;
                    answer = Outcome("security", "missing or unknown x-api-key");
                }
                else if (request.HttpMethod != "GET" || request.Url.AbsolutePath.TrimEnd('/') != "/PractitionerRole")
                {
                    status = 404;
                    answer = Outcome("not-supported", request.HttpMethod + " " + request.Url.AbsolutePath + " is not served");
                }
                else
                {
                    try
                    {
                        answer = Search(request.QueryString);
                    }
                    catch (FormatException ex)
                    {
                        status = 400;
                        answer = Outcome("invalid", ex.Message);
                    }
                }
                var body = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/fhir+json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private JObject Search(NameValueCollection query)
        {
            IEnumerable<JObject> matches = _roles;
            foreach (string name in query.AllKeys.Where(k => k != null))
            {
                foreach (string value in query.GetValues(name))
                {
                    // Names with a modifier, such as practitioner.name:exact or active:missing,
                    // match no case here and so filter nothing, where a FHIR server would apply
                    // the modifier.
                    switch (name)
                    {
                        case "practitioner.name":
                            matches = matches.Where(r => Referenced(r["practitioner"])?["name"]?.Any(n => NameStartsWith(n, value)) == true);
                            break;
                        case "active":
                            // A role with no active element counts as inactive, so active=false
                            // matches it; in FHIR token search, a resource without the element
                            // matches neither value unless :missing is asked for.
                            matches = matches.Where(r => ((bool?)r["active"] ?? false) == bool.Parse(value));
                            break;
                        case "specialty":
                            matches = matches.Where(r => r["specialty"]?.Any(c => TokenMatches(c["coding"], "system", "code", value)) == true);
                            break;
                        case "role":
                            matches = matches.Where(r => r["code"]?.Any(c => TokenMatches(c["coding"], "system", "code", value)) == true);
                            break;
                        case "identifier":
                            matches = matches.Where(r => TokenMatches(r["identifier"], "system", "value", value));
                            break;
                        case "practitioner.identifier":
                            matches = matches.Where(r => TokenMatches(Referenced(r["practitioner"])?["identifier"], "system", "value", value));
                            break;
                        case "_id":
                            matches = matches.Where(r => value.Split(',').Contains((string)r["id"]));
                            break;
                    }
                }
            }

            var all = matches.ToList();
            int count = Number(query["_count"] ?? query["size"], 10);
            int first = query["_page"] != null ? (Number(query["_page"], 1) - 1) * count : Number(query["page"], 0) * count;
            var page = all.Skip(Math.Max(first, 0)).Take(count).ToList();

            var entries = new JArray(page.Select(r => Entry(r, "match")));
            var included = new HashSet<JObject>();
            foreach (string include in query.GetValues("_include") ?? new string[0])
            {
                string path = include.StartsWith("PractitionerRole:") ? include.Substring("PractitionerRole:".Length) : null;
                if (!Includes.Contains(path)) throw new FormatException("_include " + include + " is not supported");
                foreach (var role in page)
                {
                    var references = role[path] == null ? new JArray() : role[path] as JArray ?? new JArray(role[path]);
                    foreach (var resource in references.Select(Referenced).Where(r => r != null && included.Add(r)))
                    {
                        entries.Add(Entry(resource, "include"));
                    }
                }
            }
            // The Bundle carries no link element (self, next, previous), so a client that pages by
            // following FHIR next links stops after the first page and must pass _page or page
            // itself.
            return new JObject
            {
                ["resourceType"] = "Bundle",
                ["type"] = "searchset",
                ["total"] = all.Count,
                ["entry"] = entries
            };
        }

        private JObject Referenced(JToken reference)
        {
            string key = (string)reference?["reference"];
            return key != null && _resources.TryGetValue(key, out var resource) ? resource : null;
        }

        private JObject Entry(JObject resource, string mode) => new JObject
        {
            ["fullUrl"] = BaseUrl + resource["resourceType"] + "/" + resource["id"],
            ["resource"] = resource,
            ["search"] = new JObject { ["mode"] = mode }
        };

        private static bool NameStartsWith(JToken name, string value)
        {
            // FHIR's HumanName name search also covers suffix; this match looks only at family,
            // text, given and prefix.
            var parts = new[] { name["family"], name["text"] }.Concat(name["given"] ?? new JArray()).Concat(name["prefix"] ?? new JArray());
            return parts.Any(p => p != null && ((string)p).StartsWith(value, StringComparison.OrdinalIgnoreCase));
        }

        // A token is code, |code (no system), system|code or system| (any code).
        private static bool TokenMatches(JToken items, string systemField, string codeField, string token)
        {
            int bar = token.IndexOf('|');
            string system = bar < 0 ? null : token.Substring(0, bar);
            string code = bar < 0 ? token : token.Substring(bar + 1);
            return items?.Any(i => (system == null || (string)i[systemField] == (system == "" ? null : system))
                                   && (code == "" || (string)i[codeField] == code)) == true;
        }

        private static int Number(string value, int unset)
        {
            if (value == null) return unset;
            if (!int.TryParse(value, out int number) || number < 0) throw new FormatException("not a page number or size: " + value);
            return number;
        }

        private static JObject Outcome(string code, string text) => new JObject
        {
            ["resourceType"] = "OperationOutcome",
            ["issue"] = new JArray(new JObject { ["severity"] = "error", ["code"] = code, ["diagnostics"] = text })
        };
    }
}
