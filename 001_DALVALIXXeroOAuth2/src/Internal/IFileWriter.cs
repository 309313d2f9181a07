/*
 * Saves a byte array at a path and reads a path's bytes back, asynchronously.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System.Threading;
    using System.Threading.Tasks;

    internal interface IFileWriter
    {
        Task Save(string path, byte[] bytes, CancellationToken cancellationToken);

        Task<byte[]> Read(string path, CancellationToken cancellationToken);
    }
}
