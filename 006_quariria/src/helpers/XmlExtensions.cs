/*
 * XElement helpers that save or read an element's text.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace quariria.helpers {
	public static class XmlExtensions {
		public static void ValueToDisc(this XElement element, string outputLocation, string filename, bool isContentBase64) {
			var content = element?.Value;

			// Nothing is written, and no folder is created, when the element is null or its value
			// is empty; otherwise any existing file is overwritten, with Base64 content decoded to
			// bytes first.
			if (content?.Length > 0)
			{
                Directory.CreateDirectory(outputLocation);

                if (isContentBase64)
                {
                    File.WriteAllBytes(@Path.Combine(outputLocation, filename), Convert.FromBase64String(content));
                }
                else
                {
                    File.WriteAllText(@Path.Combine(outputLocation, filename), content);
                }
			}
		}

        public static string ValueOrEmptyString(this XElement element) => element?.Value ?? string.Empty;
	}
}
