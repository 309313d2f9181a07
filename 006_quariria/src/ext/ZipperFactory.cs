/*
 * Hands out the DotNetZip zipper, which unpacks every file entry of an archive into a folder,
 * passing each written path to a callback, and packs one file into a folder as its name plus .zip.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace quariria.ext
{
    internal static class ZipperFactory
    {
        internal static IZipper GetZipper()
        {
            return new Zipper();
        }
    }

    /// <summary>
    /// Zip files through DotNetZip.
    /// </summary>
    internal class Zipper : IZipper
    {
        public void ExtractEachFile(string zipFile, String destination, Action<string> fileName)
        {
            using (var zip = ZipFile.Read(zipFile))
            {
                foreach (var entry in zip)
                {
                    // Directory entries are skipped so the callback only gets file paths; a file
                    // already at the target is replaced without asking.
                    if (entry.IsDirectory) continue;
                    entry.Extract(destination, ExtractExistingFileAction.OverwriteSilently);
                    fileName(Path.Combine(destination, entry.FileName));
                }
            }
        }

        /// <summary>
        /// Zips the one file, under its own name, into destination as name.zip; returns that path.
        /// </summary>
        public string ZipUpFile(string fileToZip, string destination)
        {
            var zipFile = Path.Combine(destination, Path.GetFileNameWithoutExtension(fileToZip) + ".zip");
            using (var zip = new ZipFile())
            {
                // The empty directory path puts the file at the archive's root, so
                // C:\out\report.xml is stored as report.xml.
                zip.AddFile(fileToZip, "");
                zip.Save(zipFile);
            }
            return zipFile;
        }
    }
}
