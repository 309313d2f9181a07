/*
 * Manages a set of temporary files under one base folder, all removed together when the instance
 * is disposed. Instances come only from Factory.New, and each new instance is also stored in the
 * static _vipTF, replacing any earlier one. The path-producing methods register their path without
 * creating the file. Dispose deletes the registered files and then the whole base folder.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;

namespace quariria.helpers
{
    public sealed class VipTempFiles : IDisposable
    {
        readonly TempFileCollection _tfc;
        public static VipTempFiles _vipTF;
        VipTempFiles()
        {
            _tfc = new TempFileCollection { KeepFiles = false };
            CreateDirectory(_tfc.BasePath);
            _vipTF = this;
        }

        public static class Factory
        {
            public static VipTempFiles New() => new VipTempFiles();
        }

        public string GetRandomFileName(string extension) => GetRandomFileName(extension, false);

        public string GetRandomFileName(string extension, bool useSeparateFolder)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentException(@"Invalid extension!");
            }

            // With useSeparateFolder set, each call gets its own random subfolder under the base
            // path.
            string basePath = useSeparateFolder ? Path.Combine(_tfc.BasePath, Path.GetRandomFileName()) : _tfc.BasePath;

            if(useSeparateFolder) CreateDirectory(basePath);

            return AddToTempCollection(Path.Combine(basePath, Path.ChangeExtension(Path.GetRandomFileName(), extension)));
        }

        public string GetTempFile(string filename)
        {
            // The name must contain a dot; it is placed in a fresh random subfolder, so two calls
            // with the same name get different paths.
            if (string.IsNullOrWhiteSpace(filename) || !filename.Contains("."))
            {
                throw new ArgumentException(@"Invalid filename!");
            }

            string tempFolder = Path.Combine(_tfc.BasePath, Path.GetRandomFileName());

            CreateDirectory(tempFolder);

            return AddToTempCollection(Path.Combine(tempFolder,filename));
        }

        public void AddFileToWatchList(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentException(@"Invalid filename!");
            }

            AddToTempCollection(filename);
        }

        private static void CreateDirectory(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        private string AddToTempCollection(string filename)
        {
            // Registered with keepFile set to false, so disposal deletes the file; registering the
            // same path twice throws ArgumentException.
            _tfc.AddFile(filename, false);

            return filename;
        }

        public void Dispose()
        {
            // The base path is read before disposal; the folder is then removed with everything in
            // it, including files that were never registered.
            var tempBasePath = _tfc?.BasePath;
            ((IDisposable)_tfc)?.Dispose();

            if(!string.IsNullOrWhiteSpace(tempBasePath) && Directory.Exists(tempBasePath))
                GeneralFunctions.DeleteDirectory(tempBasePath);
        }

    }
}
