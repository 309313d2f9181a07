/*
 * Registers three commands that call the PDF filter the way the codecs engine does. Each fills a
 * dispatch structure, passes its address as an IntPtr to a PdfCodec method, and sends any result
 * other than Module1.SUCCESS to PdfError, which prints it and returns exit code 2. File names and
 * pixel buffers are pinned with fixed so their addresses stay valid during each call.
 */
using System;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.Codecs.Pdf;

namespace Example
{
    // Part 002: the PDF filter, called as the codecs engine calls it.
    internal static partial class Program
    {
        private static unsafe void AddPdf()
        {
            Add("pdf-info", "<file.pdf>", a =>
            {
                var codec = new PdfCodec();
                fixed (char* fileName = a[0])
                {
                    var info = new _INFODISPATCH { pszFileName = fileName, nPage = 1 };
                    // The first pass always runs, because nPageCount is known only after fltInfo
                    // has filled it. For a three-page file, pages 1, 2 and 3 are read and the loop
                    // stops at 4.
                    for (int res; info.nPage == 1 || info.nPage <= info.nPageCount; info.nPage++)
                    {
                        if ((res = codec.fltInfo((IntPtr)(&info))) != Module1.SUCCESS) return PdfError(res);
                        if (info.nPage == 1) Console.WriteLine("pages: " + info.nPageCount);
                        Console.WriteLine("page " + info.nPage + ": " + info.nWidth + " x " + info.nHeight + " at " + info.nXResolution + " dpi");
                    }
                }
                return 0;
            });
            Add("pdf-save", "<out.pdf> <width> <height>", a =>
            {
                int width = int.Parse(a[1]), height = int.Parse(a[2]);
                // The buffer holds three bytes per pixel with no row padding, matching
                // BytesPerLine below; a 100 x 50 image needs 15000 bytes.
                var data = new byte[width * 3 * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        // The first byte rises across each row and the second down the rows; for
                        // example, x = 50 of width 100 gives 127. The third byte is always 128.
                        data[(y * width + x) * 3] = (byte)(255 * x / width);
                        data[(y * width + x) * 3 + 1] = (byte)(255 * y / height);
                        data[(y * width + x) * 3 + 2] = 128;
                    }
                fixed (char* fileName = a[0])
                fixed (byte* pixels = data)
                {
                    var bitmap = new _BITMAPHANDLE { Width = width, Height = height, BitsPerPixel = 24, BytesPerLine = width * 3, XResolution = 72, YResolution = 72, Data = pixels };
                    var save = new _SAVEDISPATCH { pszFileName = fileName, pBitmap = &bitmap };
                    int res = new PdfCodec().fltSave((IntPtr)(&save));
                    if (res != Module1.SUCCESS) return PdfError(res);
                }
                Console.WriteLine("saved a " + width + " x " + height + " image to " + a[0]);
                return 0;
            });
            Add("pdf-delete-page", "<file.pdf> <page>", a =>
            {
                fixed (char* fileName = a[0])
                {
                    // The page number goes to the filter exactly as parsed, with no range check
                    // here.
                    var delete = new _DELETEPAGEDISPATCH { pszFileName = fileName, nPage = int.Parse(a[1]) };
                    int res = new PdfCodec().fltDeletePage((IntPtr)(&delete));
                    if (res != Module1.SUCCESS) return PdfError(res);
                }
                Console.WriteLine("deleted page " + a[1] + " of " + a[0]);
                return 0;
            });
        }

        private static int PdfError(int res)
        {
            Console.WriteLine("Error: filter returned " + res);
            return 2;
        }
    }
}
