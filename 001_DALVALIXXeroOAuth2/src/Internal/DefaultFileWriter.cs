/*
 * Implements IFileWriter with synchronous whole-file reads and writes wrapped in completed tasks,
 * tracing each call; the cancellation token is not consulted.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DALVALIX.Xero.OAuth2.Internal
{
    internal class DefaultFileWriter : IFileWriter
    {
        public Task Save(string path, byte[] bytes, CancellationToken cancellationToken)
        {
            try
            {
                DALVALIXDebug.WriteLine("File", "Write");
                // Creates the file or replaces its entire contents.
                File.WriteAllBytes(path, bytes);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                DALVALIXDebug.WriteLine("File", $"Error writing: {ex}");
                throw;
            }
        }

        public Task<byte[]> Read(string path, CancellationToken cancellationToken)
        {
            try
            {
                DALVALIXDebug.WriteLine("File", "Read");
                return Task.FromResult(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                // Every read failure is traced as NotFound, not only a missing file, and is then
                // rethrown unchanged.
                DALVALIXDebug.WriteLine("File", "NotFound");
                throw;
            }
        }
    }
}
