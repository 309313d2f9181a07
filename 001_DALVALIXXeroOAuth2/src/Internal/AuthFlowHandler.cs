/*
 * Bridges an external redirect callback to an awaiting caller through a single-use
 * TaskCompletionSource. Handle runs the redirect action and stores its result or exception, Error
 * and Cancel complete the source directly, and GetResultAsync awaits it. Only the first completion
 * counts; later calls return false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace DALVALIX.Xero.OAuth2.Internal;

internal class AuthFlowHandler<TResult> : IAuthFlowHandler<TResult>
{
    private readonly Func<Uri, CancellationToken, Task<TResult>> _redirectAction;
    private readonly TaskCompletionSource<TResult> _tcs = new TaskCompletionSource<TResult>();

    public AuthFlowHandler(Func<Uri, CancellationToken, Task<TResult>> redirectAction)
    {
        _redirectAction = redirectAction;
    }

    public async Task<bool> Handle(Uri uri, CancellationToken cancellationToken)
    {
        try
        {
            TResult res = await _redirectAction(uri, cancellationToken).ConfigureAwait(false);
            return _tcs.TrySetResult(res);
        }
        catch (Exception ex)
        {
            return _tcs.TrySetException(ex);
        }
    }

    public bool Error(Exception ex)
    {
        return _tcs.TrySetException(ex);
    }

    public bool Cancel()
    {
        return _tcs.TrySetCanceled();
    }

    public async Task<TResult> GetResultAsync(CancellationToken cancellationToken)
    {
        try
        {
            return await _tcs.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (TaskCanceledException)
        {
            // Both caller cancellation and a Cancel() call end up here, rethrown as a
            // TaskCanceledException carrying the NoTokenReturned message.
            throw new TaskCanceledException(StringResources.FormatString("NoTokenReturned"));
        }
    }
}
