using System;
using System.Security.Cryptography.X509Certificates;
using DALVALIX.Xero.OAuth2.Internal;
using XeroIdentity;

namespace DALVALIX.Xero.OAuth2.Tests
{
    /// <summary>
    /// The stand-in sign-in service on https://localhost (the part's addresses have no port), with the
    /// part's endpoint settings pointed at it.
    /// </summary>
    public sealed class SignInService : IDisposable
    {
        public SignInService()
        {
            Server = new XeroIdentityServer(443, "test-client", "test-secret");
            Trust(Server.Certificate);
            XeroAuthClient.AuthorizeHost = "localhost";
            XeroAuthClient.AuthorizePath = "/authorize";
            XeroAuthClient.TokenHost = "localhost";
            XeroAuthClient.TokenPath = "/token";
            XeroAuthClient.ConnectionsUri = "https://localhost/connections";
        }

        public XeroIdentityServer Server { get; }

        public void Dispose() => Server.Dispose();

        // Mono's HttpClient checks certificates against Mono's own trust store only; this adds the
        // stand-in's certificate as a trust anchor for this process alone.
        private static void Trust(X509Certificate2 certificate)
        {
            var settingsType = Type.GetType("Mono.Security.Interface.MonoTlsSettings, Mono.Security", true);
            var settings = settingsType.GetProperty("DefaultSettings").GetValue(null);
            settingsType.GetProperty("TrustAnchors").SetValue(settings, new X509CertificateCollection { new X509Certificate2(certificate.RawData) });
        }
    }
}
