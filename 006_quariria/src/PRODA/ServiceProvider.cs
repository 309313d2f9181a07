using System.Collections.Generic;

namespace quariria.PRODA
{
    /// <summary>
    /// The services a device gets access tokens for, by the code stored with each token
    /// (u_prodaAccessToken.serviceProvider). Audience is the token's aud claim.
    /// </summary>
    public class ServiceProvider
    {
        public string Code { get; private set; }
        public string Audience { get; private set; }

        public static readonly ServiceProvider PRODA = new ServiceProvider { Code = "PRODA", Audience = "https://proda.humanservices.gov.au" };
        public static readonly ServiceProvider MCOL = new ServiceProvider { Code = "MCOL", Audience = "https://medicareaustralia.gov.au/MCOL" };

        private static readonly Dictionary<string, ServiceProvider> Services = new Dictionary<string, ServiceProvider>
        {
            { PRODA.Code, PRODA },
            { MCOL.Code, MCOL }
        };

        /// <summary>
        /// An unknown code gives null.
        /// </summary>
        public static ServiceProvider GetByCode(string code)
        {
            return code != null && Services.TryGetValue(code, out var serviceProvider) ? serviceProvider : null;
        }
    }
}
