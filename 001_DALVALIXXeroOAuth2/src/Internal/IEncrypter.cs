/*
 * Encrypts text to bytes and decrypts bytes back to text; each call is async and cancellable.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System.Threading;
    using System.Threading.Tasks;

    internal interface IEncrypter
    {
        Task<string> Decrypt(byte[] bytes, CancellationToken cancellationToken);

        Task<byte[]> Encrypt(string data, CancellationToken cancellationToken);
    }
}
