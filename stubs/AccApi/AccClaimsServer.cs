// Stand-in for the ACC claims service (the outside service can't be had here). It serves HTTPS on
// 127.0.0.1 only, on the port its caller names, with the run's server certificate (RunCertificates), and
// answers only a client that shows a certificate issued by the run's CA (403 otherwise) and the caller's
// key in the apiKey header (401 otherwise). Claims are kept in memory.
//   POST api/v2/claims                  a claim: vendorId, providerId, patient.nhi, accidentDate
//                                       (yyyy-MM-dd, not after today), diagnoses[].code are required
//                                       (400 with the list of errors otherwise). It keeps the claim and
//                                       answers its new claimNumber with its claimStatusList.
//   GET  api/v2/claims/status           ?claimNumber&vendorId&providerId: the kept claim's claimStatusList
//                                       (404 for a claim that is not this vendor's and provider's).
//   POST api/v2/claims/vendors/invoice  an invoice: vendorId, claimNumber, invoiceNumber, lines[].code and
//                                       lines[].fee; the claim must be the vendor's and have cover. 202 with
//                                       a submissionId, the status and the total.
// Cover: a claim gets coverStatus "Accepted" unless it is lodged more than a year after the accident or a
// diagnosis code is not a five-character Read code; then it has no coverStatus, and each diagnosis says
// why in resultError.
namespace AccApiStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Web;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public sealed class AccClaimsServer : IDisposable
    {
        private static readonly Regex ReadCode = new Regex("^[A-Za-z0-9.]{5}$");

        private readonly TcpListener _listener;
        private readonly RunCertificates _certificates;
        private readonly string _apiKey;
        private readonly Dictionary<string, JObject> _claims = new Dictionary<string, JObject>();
        private readonly Random _random = new Random();
        private int _submissions;

        public AccClaimsServer(int port, string apiKey, RunCertificates certificates)
        {
            _apiKey = apiKey;
            _certificates = certificates;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            BaseUrl = "https://localhost:" + port + "/";
            Task.Run(AcceptLoop);
        }

        /// <summary>The address the practice's settings take (it ends with a slash).</summary>
        public string BaseUrl { get; }

        public void Dispose() => _listener.Stop();

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) => true))
                {
                    await ssl.AuthenticateAsServerAsync(_certificates.Server, true, SslProtocols.Tls12, false).ConfigureAwait(false);
                    var head = ReadHead(ssl).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var requestLine = head[0].Split(' ');
                    var headers = head.Skip(1).Where(h => h.Contains(":"))
                        .ToDictionary(h => h.Substring(0, h.IndexOf(':')).Trim(), h => h.Substring(h.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
                    if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        await Write(ssl, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n")).ConfigureAwait(false);
                    }
                    var body = new byte[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
                    for (int read = 0, n; read < body.Length; read += n)
                    {
                        if ((n = ssl.Read(body, read, body.Length - read)) == 0) break;
                    }

                    var (status, answer) = requestLine.Length < 3 ? (400, Errors("not an HTTP request"))
                        : ssl.RemoteCertificate == null || !_certificates.Issued(ssl.RemoteCertificate) ? (403, Message("a client certificate from the CA is required"))
                        : !headers.TryGetValue("apiKey", out var key) || key != _apiKey ? (401, Message("missing or unknown apiKey"))
                        : Handle(requestLine[0], new Uri(new Uri(BaseUrl), requestLine[1]), Encoding.UTF8.GetString(body));
                    var content = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                    var response = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json; charset=utf-8\r\n"
                                                           + $"Content-Length: {content.Length}\r\nConnection: close\r\n\r\n");
                    await Write(ssl, response.Concat(content).ToArray()).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is AuthenticationException)
            {
                // the client went away or did not finish the handshake
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                head.Add((byte)b);
            }
            return Encoding.ASCII.GetString(head.ToArray());
        }

        private static Task Write(Stream stream, byte[] bytes) => stream.WriteAsync(bytes, 0, bytes.Length);

        private (int, JObject) Handle(string method, Uri uri, string body)
        {
            string path = uri.AbsolutePath;
            lock (_claims)
            {
                if (method == "POST" && path == "/api/v2/claims") return Read(body, SubmitClaim);
                if (method == "GET" && path == "/api/v2/claims/status") return ClaimStatus(HttpUtility.ParseQueryString(uri.Query));
                if (method == "POST" && path == "/api/v2/claims/vendors/invoice") return Read(body, SubmitInvoice);
            }
            return (404, Message(method + " " + path + " is not served"));
        }

        private static (int, JObject) Read(string body, Func<JObject, (int, JObject)> handle)
        {
            JObject json;
            try
            {
                json = JObject.Parse(body);
            }
            catch (JsonReaderException ex)
            {
                return (400, Errors("the body is not a JSON object: " + ex.Message));
            }
            return handle(json);
        }

        private (int, JObject) SubmitClaim(JObject claim)
        {
            var errors = Missing(claim, "vendorId", "providerId", "patient.nhi", "accidentDate");
            var diagnoses = claim["diagnoses"] as JArray;
            if (diagnoses == null || diagnoses.Count == 0) errors.Add("diagnoses is required");
            else errors.AddRange(diagnoses.Select((d, i) => (d, i)).Where(x => string.IsNullOrWhiteSpace((string)x.d["code"])).Select(x => $"diagnoses[{x.i}].code is required"));
            DateTime accidentDate = default;
            if (claim["accidentDate"] != null && !DateTime.TryParseExact(claim["accidentDate"].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out accidentDate))
            {
                errors.Add("accidentDate is not a date (yyyy-MM-dd)");
            }
            else if (accidentDate > DateTime.Today) errors.Add("accidentDate is after today");
            if (errors.Count > 0) return (400, Errors(errors.ToArray()));

            string number;
            do number = $"{(char)('A' + _random.Next(26))}{(char)('A' + _random.Next(26))}{_random.Next(100000):D5}";
            while (_claims.ContainsKey(number));

            bool late = accidentDate < DateTime.Today.AddYears(-1);
            var results = new JArray();
            foreach (var diagnosis in diagnoses)
            {
                var result = new JObject { ["code"] = diagnosis["code"], ["description"] = diagnosis["description"] };
                if (late) result["resultError"] = "The claim was lodged more than a year after the accident";
                else if (!ReadCode.IsMatch((string)diagnosis["code"])) result["resultError"] = diagnosis["code"] + " is not a Read code";
                results.Add(result);
            }
            var status = new JObject { ["claimNumber"] = number };
            if (results.All(r => r["resultError"] == null)) status["coverStatus"] = "Accepted";
            status["diagnoses"] = results;
            _claims[number] = new JObject { ["claim"] = claim, ["status"] = status };
            return (200, new JObject { ["claimNumber"] = number, ["claimStatusList"] = new JArray(status) });
        }

        private (int, JObject) ClaimStatus(System.Collections.Specialized.NameValueCollection query)
        {
            var missing = new[] { "claimNumber", "vendorId", "providerId" }.Where(p => string.IsNullOrEmpty(query[p])).Select(p => p + " is required").ToArray();
            if (missing.Length > 0) return (400, Errors(missing));
            if (!_claims.TryGetValue(query["claimNumber"], out var kept)
                || (string)kept["claim"]["vendorId"] != query["vendorId"] || (string)kept["claim"]["providerId"] != query["providerId"])
            {
                return (404, Message("no claim " + query["claimNumber"] + " for this vendor and provider"));
            }
            return (200, new JObject { ["claimStatusList"] = new JArray(kept["status"]) });
        }

        private (int, JObject) SubmitInvoice(JObject invoice)
        {
            var errors = Missing(invoice, "vendorId", "claimNumber", "invoiceNumber");
            var lines = invoice["lines"] as JArray;
            if (lines == null || lines.Count == 0) errors.Add("lines is required");
            else
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    if (string.IsNullOrWhiteSpace((string)lines[i]["code"])) errors.Add($"lines[{i}].code is required");
                    if (lines[i]["fee"]?.Type != JTokenType.Float && lines[i]["fee"]?.Type != JTokenType.Integer) errors.Add($"lines[{i}].fee is required");
                }
            }
            if (errors.Count == 0)
            {
                if (!_claims.TryGetValue((string)invoice["claimNumber"], out var kept) || (string)kept["claim"]["vendorId"] != (string)invoice["vendorId"])
                    errors.Add("claimNumber is not a claim of this vendor");
                else if (kept["status"]["coverStatus"] == null) errors.Add("claim " + invoice["claimNumber"] + " has no cover");
            }
            if (errors.Count > 0) return (400, Errors(errors.ToArray()));
            return (202, new JObject
            {
                ["submissionId"] = "S" + (++_submissions).ToString("D6"),
                ["invoiceNumber"] = invoice["invoiceNumber"],
                ["status"] = "Received",
                ["total"] = lines.Sum(l => (decimal)l["fee"])
            });
        }

        private static List<string> Missing(JObject json, params string[] paths) =>
            paths.Where(p => string.IsNullOrWhiteSpace(json.SelectToken(p)?.ToString())).Select(p => p + " is required").ToList();

        private static JObject Errors(params string[] errors) => new JObject { ["errors"] = new JArray(errors.Select(e => (object)e).ToArray()) };

        private static JObject Message(string text) => new JObject { ["message"] = text };
    }
}
