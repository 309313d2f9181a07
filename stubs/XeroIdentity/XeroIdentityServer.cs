// Stand-in for Xero's sign-in service and its connections endpoint (the outside server can't be had
// here). It serves HTTPS on 127.0.0.1 only, on the port its caller names, with a self-signed certificate
// for "localhost" that the caller has to trust (see Certificate). One app is registered: ClientId, with
// ClientSecret for the client secret flow; the PKCE flow sends no secret.
//   GET  /authorize    redirects at once to redirect_uri?code=…&state=… and sets a sign-in session cookie
//   POST /token        authorization_code (Basic client secret, or PKCE verifier) and refresh_token grants
//   GET  /connections  the one tenant, for an access token it has issued; 401 otherwise
// Codes and refresh tokens work once; every token it issues is new and random.
namespace XeroIdentity
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;

    public sealed class XeroIdentityServer : IDisposable
    {
        private const int ExpiresIn = 1800;

        private readonly TcpListener _listener;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Grant> _codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _refreshTokens = new Dictionary<string, Grant>();
        private readonly HashSet<string> _accessTokens = new HashSet<string>();
        private readonly DateTime _connectedUtc = DateTime.UtcNow;

        public XeroIdentityServer(int port, string clientId, string clientSecret)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            Certificate = SelfSignedCertificate.Create("localhost");
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public string ClientId { get; }

        public string ClientSecret { get; }

        public X509Certificate2 Certificate { get; }

        public string ConnectionId { get; } = Guid.NewGuid().ToString();

        public string TenantId { get; } = Guid.NewGuid().ToString();

        public void Dispose()
        {
            _listener.Stop();
        }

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
                using (var ssl = new SslStream(client.GetStream()))
                {
                    await ssl.AuthenticateAsServerAsync(Certificate, false, SslProtocols.Tls12, false).ConfigureAwait(false);
                    var reader = new StreamReader(ssl, Encoding.ASCII);
                    var requestLine = (await reader.ReadLineAsync().ConfigureAwait(false) ?? string.Empty).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync().ConfigureAwait(false)))
                    {
                        var colon = line.IndexOf(':');
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }

                    var body = new char[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
                    for (int read = 0, n; read < body.Length; read += n)
                    {
                        if ((n = await reader.ReadAsync(body, read, body.Length - read).ConfigureAwait(false)) == 0)
                        {
                            break;
                        }
                    }

                    var response = requestLine.Length < 3
                        ? Response.Error(400, "invalid_request")
                        : Handle(requestLine[0], new Uri(new Uri("https://localhost/"), requestLine[1]), headers, new string(body));
                    var bytes = response.Write();
                    await ssl.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is AuthenticationException)
            {
                // the client went away
            }
        }

        private Response Handle(string method, Uri uri, Dictionary<string, string> headers, string body)
        {
            switch ($"{method} {uri.AbsolutePath}")
            {
                case "GET /authorize":
                    return Authorize(HttpUtility.ParseQueryString(uri.Query));
                case "POST /token":
                    return Token(headers, HttpUtility.ParseQueryString(body));
                case "GET /connections":
                    return Connections(headers);
                default:
                    return Response.Error(404, "not_found");
            }
        }

        private Response Authorize(NameValueCollection query)
        {
            var redirectUri = query["redirect_uri"];
            var challenge = query["code_challenge"];
            // Xero's service refuses a redirect_uri that isn't registered for the app; here any
            // non-empty one is taken, and it is only compared again when the code is exchanged at
            // /token.
            if (query["client_id"] != ClientId || query["response_type"] != "code" || string.IsNullOrEmpty(redirectUri)
                || (challenge != null && query["code_challenge_method"] != "S256"))
            {
                return Response.Error(400, "invalid_request");
            }

            var code = NewToken();
            lock (_lock)
            {
                _codes[code] = new Grant { RedirectUri = redirectUri, CodeChallenge = challenge, Scope = query["scope"] };
            }

            var location = redirectUri + (redirectUri.Contains("?") ? "&" : "?") + "code=" + Uri.EscapeDataString(code)
                           + "&state=" + Uri.EscapeDataString(query["state"] ?? string.Empty);
            var response = new Response(302, string.Empty);
            response.Headers.Add("Location: " + location);
            response.Headers.Add("Set-Cookie: xero_session=" + NewToken() + "; Path=/; Secure; HttpOnly");
            return response;
        }

        private Response Token(Dictionary<string, string> headers, NameValueCollection form)
        {
            // A confidential client signs in with Basic; a PKCE client names itself in the body.
            var basic = headers.TryGetValue("Authorization", out var auth) && auth.StartsWith("Basic ", StringComparison.Ordinal);
            if (basic ? Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6))) != ClientId + ":" + ClientSecret
                      : form["client_id"] != ClientId)
            {
                return Response.Error(401, "invalid_client");
            }

            Grant grant;
            lock (_lock)
            {
                switch (form["grant_type"])
                {
                    case "authorization_code":
                        if (!Take(_codes, form["code"] ?? string.Empty, out grant) || grant.RedirectUri != form["redirect_uri"])
                        {
                            return Response.Error(400, "invalid_grant");
                        }

                        if (grant.CodeChallenge == null ? !basic : Challenge(form["code_verifier"] ?? string.Empty) != grant.CodeChallenge)
                        {
                            return Response.Error(400, "invalid_grant");
                        }

                        break;
                    case "refresh_token":
                        if (!Take(_refreshTokens, form["refresh_token"] ?? string.Empty, out grant))
                        {
                            return Response.Error(400, "invalid_grant");
                        }

                        break;
                    default:
                        return Response.Error(400, "unsupported_grant_type");
                }

                string accessToken = NewToken(), refreshToken = NewToken();
                // Issued access tokens are only ever added to this set, so here one stays accepted
                // by /connections for the server's whole life, while Xero's service refuses one
                // once its expires_in has run out.
                _accessTokens.Add(accessToken);
                _refreshTokens[refreshToken] = grant;
                // The id_token is a bare random string here, while OpenID Connect, which Xero's
                // service follows, makes it a signed JWT, so nothing here can be decoded as one.
                return Response.Json(200,
                    $"{{\"id_token\":\"{NewToken()}\",\"access_token\":\"{accessToken}\",\"expires_in\":{ExpiresIn}," +
                    $"\"token_type\":\"Bearer\",\"refresh_token\":\"{refreshToken}\",\"scope\":\"{grant.Scope}\"}}");
            }
        }

        private Response Connections(Dictionary<string, string> headers)
        {
            bool known;
            lock (_lock)
            {
                known = headers.TryGetValue("Authorization", out var auth) && auth.StartsWith("Bearer ", StringComparison.Ordinal)
                        && _accessTokens.Contains(auth.Substring(7));
            }

            if (!known)
            {
                return Response.Error(401, "invalid_token");
            }

            var date = _connectedUtc.ToString("o");
            // Xero's connections response also names the organisation in tenantName; entries here
            // have no tenantName.
            return Response.Json(200,
                $"[{{\"id\":\"{ConnectionId}\",\"tenantId\":\"{TenantId}\",\"tenantType\":\"ORGANISATION\"," +
                $"\"createdDateUtc\":\"{date}\",\"updatedDateUtc\":\"{date}\"}}]");
        }

        private static bool Take(Dictionary<string, Grant> grants, string key, out Grant grant)
        {
            return grants.TryGetValue(key, out grant) && grants.Remove(key);
        }

        private static string Challenge(string verifier)
        {
            using (var sha = SHA256.Create())
            {
                return Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
            }
        }

        private static string NewToken()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            return Base64Url(bytes);
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private class Grant
        {
            public string RedirectUri { get; set; }

            public string CodeChallenge { get; set; }

            public string Scope { get; set; }
        }

        private class Response
        {
            public Response(int status, string body, string contentType = "text/plain")
            {
                Status = status;
                Body = body;
                Headers.Add("Content-Type: " + contentType);
            }

            public int Status { get; }

            public string Body { get; }

            public List<string> Headers { get; } = new List<string>();

            public static Response Json(int status, string json) => new Response(status, json, "application/json");

            public static Response Error(int status, string error) => Json(status, $"{{\"error\":\"{error}\"}}");

            public byte[] Write()
            {
                var body = Encoding.UTF8.GetBytes(Body);
                var head = $"HTTP/1.1 {Status} {(HttpStatusCode)Status}\r\n" + string.Join(string.Empty, Headers.ConvertAll(h => h + "\r\n"))
                           + $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n";
                var bytes = Encoding.ASCII.GetBytes(head);
                Array.Resize(ref bytes, bytes.Length + body.Length);
                body.CopyTo(bytes, bytes.Length - body.Length);
                return bytes;
            }
        }
    }
}
