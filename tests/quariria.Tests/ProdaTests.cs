using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Jose;
using Newtonsoft.Json;
using quariria.PRODA;
using Xunit;

namespace quariria.Tests
{
    // The authentication service and the practice database are not here. CryptoService makes the
    // device's key pair and public JWK without them; GenerateSignedJWT reads the stored private key
    // back from the database, so the assertion is signed here with the same call on the key as
    // GenerateKeys hands it over and DecryptString reads it.
    public class ProdaTests
    {
        [Fact]
        public void SignedAssertionVerifiesWithThePublicJwk()
        {
            CryptoService.GenerateKeys(out string publicKey, out string storedPrivateKey);
            var jwk = JsonConvert.DeserializeObject<Dictionary<string, string>>(CryptoService.GeneratePublicJwk("VIP-DEVICE-1", publicKey));
            Assert.Equal(new[] { "RSA", "sig", "RS256", "VIP-DEVICE-1" }, new[] { jwk["kty"], jwk["use"], jwk["alg"], jwk["kid"] });
            // The key's numbers are base64url without padding.
            Assert.DoesNotMatch("[+/=]", jwk["n"] + jwk["e"]);

            string token;
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(Convert.FromBase64String(CryptoService.DecryptString(storedPrivateKey)));
                token = JWT.Encode(new Dictionary<string, object> { { "sub", "VIP-DEVICE-1" }, { "iss", "2330016739" } }, rsa, JwsAlgorithm.RS256,
                    new Dictionary<string, object> { { "kid", "VIP-DEVICE-1" } });
            }

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(new RSAParameters { Modulus = Base64Url.Decode(jwk["n"]), Exponent = Base64Url.Decode(jwk["e"]) });
                var claims = JWT.Decode<Dictionary<string, object>>(token, rsa, JwsAlgorithm.RS256);
                Assert.Equal("2330016739", claims["iss"]);
                Assert.Equal(jwk["kid"], JWT.Headers(token)["kid"]);
            }

            // Another device's key does not verify it.
            CryptoService.GenerateKeys(out string otherPublicKey, out _);
            var other = JsonConvert.DeserializeObject<Dictionary<string, string>>(CryptoService.GeneratePublicJwk("VIP-DEVICE-2", otherPublicKey));
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(new RSAParameters { Modulus = Base64Url.Decode(other["n"]), Exponent = Base64Url.Decode(other["e"]) });
                Assert.Throws<IntegrityException>(() => JWT.Decode(token, rsa, JwsAlgorithm.RS256));
            }
        }

        [Fact]
        public void TokenIsRefreshedInTheLastFifthOfItsLifetime()
        {
            // An hour's token: due from 12 minutes before it expires.
            Assert.True(AccessToken.IsRefreshRequired(new AccessToken { RefreshSeconds = 3600, TokenExpiry = DateTime.Now.AddMinutes(11) }));
            Assert.False(AccessToken.IsRefreshRequired(new AccessToken { RefreshSeconds = 3600, TokenExpiry = DateTime.Now.AddMinutes(13) }));
            Assert.True(AccessToken.IsRefreshRequired(new AccessToken { RefreshSeconds = 3600, TokenExpiry = DateTime.Now.AddMinutes(-1) }));
            // Under a minute's lifetime leaves no margin.
            Assert.False(AccessToken.IsRefreshRequired(new AccessToken { RefreshSeconds = 59, TokenExpiry = DateTime.Now.AddSeconds(30) }));
        }
    }
}
