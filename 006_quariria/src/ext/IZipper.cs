/*
 * Internal zip helper: extracts files and passes each name to a callback, or zips one file.
 */
using System;

namespace quariria.ext
{
	internal interface IZipper
	{
		void ExtractEachFile(string zipFile, String destination, Action<string> fileName);
		string ZipUpFile(string fileToZip, string destination);
	}
}
