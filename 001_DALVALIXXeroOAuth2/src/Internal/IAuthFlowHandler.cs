namespace DALVALIX.Xero.OAuth2.Internal
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Takes the outcome of a browser sign-in: the redirect, an error or a cancel. The first one wins.
    /// </summary>
    internal interface IAuthFlowHandler<TResult>
    {
        Task<bool> Handle(Uri uri, CancellationToken cancellationToken);

        bool Error(Exception ex);

        bool Cancel();

        Task<TResult> GetResultAsync(CancellationToken cancellationToken);
    }
}
