// Part of the ACC claims service stand-in: the certificates of one run, made fresh each time (no key is
// kept anywhere): a CA named "HealthSecure Test CA", the stand-in's server certificate for localhost and
// 127.0.0.1, and the practice's client certificate that the CA issues. Install() puts the CA in the
// current user's trusted roots of Mono's TLS and the client certificate, with its key, in the current
// user's personal store, where the practice code looks; Dispose() takes them out again. Mono's TLS reads
// its roots from a folder of its own (~/.config/.mono/new-certs/Trust), which only Mono.Security fills,
// and keeps a stored certificate's key apart, in a key container named after it.
namespace AccApiStandIn
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Operators;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.Security.Certificates;
    using Org.BouncyCastle.X509;
    using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

    public sealed class RunCertificates : IDisposable
    {
        private readonly SecureRandom _random = new SecureRandom();
        private readonly AsymmetricCipherKeyPair _authorityKeys;
        private readonly X509Name _authorityName = new X509Name("CN=HealthSecure Test CA");
        private readonly BcCertificate _client;
        private readonly RSAParameters _clientKey;

        public RunCertificates()
        {
            _authorityKeys = NewKeys();
            var authority = Issue(_authorityName, _authorityKeys.Public, generator =>
            {
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
            });
            Authority = new X509Certificate2(authority.GetEncoded());

            var serverKeys = NewKeys();
            Server = WithKey(Issue(new X509Name("CN=localhost"), serverKeys.Public, generator =>
            {
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false,
                    new GeneralNames(new[] { new GeneralName(GeneralName.DnsName, "localhost"), new GeneralName(GeneralName.IPAddress, "127.0.0.1") }));
            }), serverKeys.Private);

            // Mono hands a stored key to its TLS with D as long as the modulus and the other private parts half
            // as long, padded with zeros, and BoringSSL refuses a number that starts with a needless zero, so the
            // client certificate would be found in the store without its key. The client's key is therefore one
            // whose private parts fill their length.
            AsymmetricCipherKeyPair clientKeys;
            do
            {
                clientKeys = NewKeys();
                _clientKey = DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)clientKeys.Private);
            }
            while (new[] { _clientKey.D, _clientKey.DP, _clientKey.DQ, _clientKey.InverseQ }.Any(part => part[0] == 0));
            // No extensions: Mono's HttpClient sends only a client certificate that matches its search for the
            // client-authentication purpose, which under Mono finds only certificates without extensions.
            _client = Issue(new X509Name("CN=Practice client, O=Stand-in practice"), clientKeys.Public, generator => { });
            Client = WithKey(_client, clientKeys.Private);
        }

        public X509Certificate2 Authority { get; }

        public X509Certificate2 Server { get; }

        public X509Certificate2 Client { get; }

        public void Install()
        {
            MonoTrustedRoots("Import");
            Change(StoreName.My, store => store.Add(Client));
            using (var key = ClientKeyContainer())
            {
                key.ImportParameters(_clientKey);
                key.PersistKeyInCsp = true;
            }
        }

        public void Dispose()
        {
            using (var key = ClientKeyContainer()) key.PersistKeyInCsp = false;
            Change(StoreName.My, store => store.Remove(Client));
            MonoTrustedRoots("Remove");
        }

        // Mono looks for a stored certificate's key in the container named after the hash of its signed part.
        private RSACryptoServiceProvider ClientKeyContainer()
        {
            byte[] hash;
            using (var sha256 = SHA256.Create()) hash = sha256.ComputeHash(_client.GetTbsCertificate());
            return new RSACryptoServiceProvider(new CspParameters { KeyContainerName = BitConverter.ToString(hash).Replace("-", "") });
        }

        // Mono.Security.X509.X509StoreManager.NewCurrentUser.TrustedRoot.Import or Remove of the CA: the roots
        // that Mono's TLS and certificate checks trust.
        private void MonoTrustedRoots(string change)
        {
            var certificateType = Type.GetType("Mono.Security.X509.X509Certificate, Mono.Security", true);
            var stores = Type.GetType("Mono.Security.X509.X509StoreManager, Mono.Security", true).GetProperty("NewCurrentUser").GetValue(null);
            var trustedRoot = stores.GetType().GetProperty("TrustedRoot").GetValue(stores);
            trustedRoot.GetType().GetMethod(change, new[] { certificateType }).Invoke(trustedRoot, new[] { Activator.CreateInstance(certificateType, Authority.RawData) });
        }

        /// <summary>Whether the run's CA signed this certificate.</summary>
        public bool Issued(System.Security.Cryptography.X509Certificates.X509Certificate certificate)
        {
            try
            {
                new X509CertificateParser().ReadCertificate(certificate.GetRawCertData()).Verify(_authorityKeys.Public);
                return true;
            }
            catch (Exception ex) when (ex is CertificateException || ex is InvalidKeyException || ex is SignatureException)
            {
                return false;
            }
        }

        private static void Change(StoreName name, Action<X509Store> change)
        {
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                change(store);
            }
            finally
            {
                store.Close();
            }
        }

        private AsymmetricCipherKeyPair NewKeys()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(_random, 2048));
            return generator.GenerateKeyPair();
        }

        private BcCertificate Issue(X509Name subject, AsymmetricKeyParameter publicKey, Action<X509V3CertificateGenerator> extensions)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ProbablePrime(64, _random));
            generator.SetIssuerDN(_authorityName);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(publicKey);
            extensions(generator);
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", _authorityKeys.Private, _random));
        }

        // X509Certificate2 takes a certificate with its key from PKCS#12 only.
        private X509Certificate2 WithKey(BcCertificate certificate, AsymmetricKeyParameter privateKey)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(certificate) });
            using (var pfx = new MemoryStream())
            {
                var password = Guid.NewGuid().ToString();
                store.Save(pfx, password.ToCharArray(), _random);
                return new X509Certificate2(pfx.ToArray(), password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }
        }
    }
}
