namespace DALVALIX.Xero.OAuth2.Internal
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Gets a new token by signing the user in.
    /// </summary>
    internal interface ITokenProvider
    {
        Task<XeroToken> GetToken(TokenHelperOptions options, CancellationToken cancellationToken);

        void ClearSession(TokenHelperOptions options);
    }
}
