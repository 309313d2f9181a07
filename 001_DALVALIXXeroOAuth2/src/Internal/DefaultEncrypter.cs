/*
 * Implements IEncrypter with the AES helpers and their embedded key, returning already-completed
 * tasks; the cancellation token is not consulted, and errors are thrown before any task is
 * returned.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DALVALIX.Xero.OAuth2.Internal
{
    internal class DefaultEncrypter : IEncrypter
    {
        public Task<string> Decrypt(byte[] bytes, CancellationToken cancellationToken)
        {
            return Task.FromResult(EncryptionHelper.DecryptStringFromBytes_Aes(bytes));
        }

        public Task<byte[]> Encrypt(string data, CancellationToken cancellationToken)
        {
            return Task.FromResult(EncryptionHelper.EncryptStringToBytes_Aes(data));
        }
    }
}
