/*
 * Drives PdfCodec's entry points the way native callers do. Each call receives a pointer to a
 * dispatch struct holding a pinned file name, a page number or bitmap pointers, and returns a
 * Module1 status code. Input PDFs are made with PdfSharp, and saved output is read back through
 * Info and through PdfPig, which checks the decoded pixels. Each test works in its own temporary
 * folder, created when xUnit builds the test object and deleted with its contents in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Leadtools;
using Leadtools.Codecs;
using PdfSharp.Drawing;
using UglyToad.PdfPig;
using Xunit;

namespace Leadtools.Codecs.Pdf.Tests
{
    public unsafe class PdfCodecTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void InfoGivesPageCountAndEachPageSize()
        {
            var file = TwoPagePdf();
            Assert.Equal(Module1.SUCCESS, Info(file, 1, out var first));
            Assert.Equal(Module1.SUCCESS, Info(file, 2, out var second));
            // Both pages report a count of 2. Each page's size equals its PdfSharp size in points,
            // reported at a resolution of 72.
            Assert.Equal((2, 595, 842, 72), (first.nPageCount, first.nWidth, first.nHeight, first.nXResolution));
            Assert.Equal((2, 612, 792), (second.nPageCount, second.nWidth, second.nHeight));
        }

        [Fact]
        public void SavedImageReadsBackAsARasterPdfPage()
        {
            var file = Path.Combine(folder, "saved.pdf");
            // 200 x 100 at 144 dpi: the first pixel is red, the rest black (blue, green, red order).
            var pixels = new byte[200 * 3 * 100];
            pixels[2] = 255;
            // fixed pins the name and the pixels, so the raw pointers in the dispatch structs stay
            // valid for every codec call inside this block.
            fixed (char* name = file)
            fixed (byte* data = pixels)
            {
                var bitmap = new _BITMAPHANDLE { Width = 200, Height = 100, BitsPerPixel = 24, BytesPerLine = 600, XResolution = 144, YResolution = 144, Data = data };
                var save = new _SAVEDISPATCH { pszFileName = name, pBitmap = &bitmap };
                Assert.Equal(Module1.SUCCESS, new PdfCodec().fltSave((IntPtr)(&save)));

                Assert.Equal(Module1.SUCCESS, Info(file, 1, out var info));
                // The page is sized from pixels and resolution: 200 / 144 × 72 = 100 points wide
                // and 100 / 144 × 72 = 50 points high.
                Assert.Equal((1, 100, 50), (info.nPageCount, info.nWidth, info.nHeight));

                var raster = new _RASTERPDFINFO();
                // Unlike the page size, the raster info keeps the stored image's own pixel size,
                // depth and resolution.
                Assert.Equal(Module1.SUCCESS, new PdfCodec().L_GetRasterPdfInfo((IntPtr)name, 1, (IntPtr)(&raster)));
                Assert.Equal((200, 100, 24, 144, 144), (raster.nWidth, raster.nHeight, raster.nBitsPerPixel, raster.nXResolution, raster.nYResolution));
            }
            // PdfPig gives red, green, blue order, so the red byte set in blue-green-red order
            // comes out first. The fourth byte, 0, begins the second pixel.
            Assert.Equal(new byte[] { 255, 0, 0, 0 }, FirstImageBytes(file, 4));
        }

        [Fact]
        public void CmykPlanesAreSavedAsOneImage()
        {
            var file = Path.Combine(folder, "cmyk.pdf");
            // 2 x 1 pixels: the first full cyan, the second full black.
            var planes = new[] { new byte[] { 255, 0 }, new byte[] { 0, 0 }, new byte[] { 0, 0 }, new byte[] { 0, 255 } };
            fixed (char* name = file)
            fixed (byte* c = planes[0], m = planes[1], y = planes[2], k = planes[3])
            {
                byte*[] data = { c, m, y, k };
                var bitmaps = new _BITMAPHANDLE[4];
                for (int i = 0; i < 4; i++)
                    bitmaps[i] = new _BITMAPHANDLE { Width = 2, Height = 1, BitsPerPixel = 8, BytesPerLine = 2, XResolution = 72, YResolution = 72, Data = data[i] };
                // The bitmap array is pinned so that pointers to its elements stay fixed while the
                // codec reads through them.
                fixed (_BITMAPHANDLE* first = bitmaps)
                {
                    _BITMAPHANDLE** array = stackalloc _BITMAPHANDLE*[] { first, first + 1, first + 2, first + 3 };
                    var save = new _SAVECMYKARRAYDISPATCH { pszFileName = name, ppBitmapArray = array, uBitmapArrayCount = 4 };
                    Assert.Equal(Module1.SUCCESS, new PdfCodec().fltSaveCMYKArray((IntPtr)(&save)));
                }
            }
            // The planes come back as one RGB image: full cyan gives 0, 255, 255 and full black
            // gives 0, 0, 0.
            Assert.Equal(new byte[] { 0, 255, 255, 0, 0, 0 }, FirstImageBytes(file, 6));
        }

        [Fact]
        public void LoadGivesABitmapOfThePageSizeThatFreeDataReleases()
        {
            var file = TwoPagePdf();
            var bitmap = new _BITMAPHANDLE();
            fixed (char* name = file)
            {
                // Page 2 is the 612 × 792 page. The codec fills the local bitmap through pBitmap.
                var load = new _LOADDISPATCH { pszFileName = name, nPage = 2, pBitmap = &bitmap };
                Assert.Equal(Module1.SUCCESS, new PdfCodec().fltLoad((IntPtr)(&load)));
            }
            Assert.Equal((612, 792, 24), (bitmap.Width, bitmap.Height, bitmap.BitsPerPixel));
            // The last byte of the pixel data is 255, as on a white page. The bitmap size equals
            // the page size in points.
            Assert.Equal(255, bitmap.Data[bitmap.BytesPerLine * bitmap.Height - 1]);
            // The pixel buffer comes from the codec and is handed back through fltFreeData with
            // the bitmap-data type.
            Assert.Equal(Module1.SUCCESS, new PdfCodec().fltFreeData((IntPtr)bitmap.Data, (int)DATATYPE.DATATYPE_BITMAPDATA));
        }

        [Fact]
        public void DeletePageLeavesTheOtherPagesButNeverNone()
        {
            var file = TwoPagePdf();
            Assert.Equal(Module1.SUCCESS, DeletePage(file, 1));
            Assert.Equal(Module1.SUCCESS, Info(file, 1, out var info));
            Assert.Equal((1, 612, 792), (info.nPageCount, info.nWidth, info.nHeight));

            // Deleting the only remaining page is refused with ERROR_INV_PARAMETER, and the file
            // still has its page afterwards.
            Assert.Equal(Module1.ERROR_INV_PARAMETER, DeletePage(file, 1));
            Assert.Equal(Module1.SUCCESS, Info(file, 1, out _));
        }

        [Fact]
        public void MissingFileMissingPageAndOtherFilesGiveTheirErrorCodes()
        {
            var missing = Path.Combine(folder, "missing.pdf");
            Assert.Equal(Module1.ERROR_FILE_NOT_FOUND, Info(missing, 1, out _));
            Assert.Equal(Module1.ERROR_FILE_NOT_FOUND, DeletePage(missing, 1));

            var file = TwoPagePdf();
            // Pages count from 1, so both page 3 of two and page 0 give ERROR_PAGE_NOT_FOUND. Text
            // saved under a .pdf name gives ERROR_FILE_FORMAT.
            Assert.Equal(Module1.ERROR_PAGE_NOT_FOUND, Info(file, 3, out _));
            Assert.Equal(Module1.ERROR_PAGE_NOT_FOUND, DeletePage(file, 0));

            var text = Path.Combine(folder, "text.pdf");
            File.WriteAllText(text, "not a PDF");
            Assert.Equal(Module1.ERROR_FILE_FORMAT, Info(text, 1, out _));
            Assert.Equal(Module1.ERROR_FILE_FORMAT, DeletePage(text, 1));
        }

        [Fact]
        public void BoundedCopiesRefuseASourceThatDoesNotFit()
        {
            var dest = new a.df();
            sbyte* fits = stackalloc sbyte[256], tooLong = stackalloc sbyte[257];
            for (int i = 0; i < 255; i++) fits[i] = (sbyte)'x';
            for (int i = 0; i < 256; i++) tooLong[i] = (sbyte)'x';
            fits[255] = tooLong[256] = 0;
            Assert.Equal(0, Module1.strcpy_s(&dest, fits));
            Assert.Equal(255, new string((sbyte*)&dest).Length);
            // strcpy_s takes 255 characters but refuses 256 with ERANGE and leaves dest starting
            // with 0. wcscpy_s below behaves the same way: it takes 259 wide characters and
            // refuses 260.
            Assert.Equal(Module1.ERANGE, Module1.strcpy_s(&dest, tooLong));
            Assert.Equal(0, *(sbyte*)&dest);

            var wide = new a.db();
            fixed (char* source = new string('x', 259), longer = new string('x', 260))
            {
                Assert.Equal(0, Module1.wcscpy_s(&wide, source));
                Assert.Equal(Module1.ERANGE, Module1.wcscpy_s(&wide, longer));
            }
            Assert.Equal('\0', *(char*)&wide);
        }

        private string TwoPagePdf()
        {
            var file = Path.Combine(folder, "two.pdf");
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                // The sizes are in points: page 1 is 595 × 842 and page 2 is 612 × 792. The file
                // name is fixed, so a second call would overwrite the file.
                foreach (var (width, height) in new[] { (595, 842), (612, 792) })
                {
                    var page = document.AddPage();
                    page.Width = XUnit.FromPoint(width);
                    page.Height = XUnit.FromPoint(height);
                }
                document.Save(file);
            }
            return file;
        }

        private static int Info(string file, int page, out _INFODISPATCH result)
        {
            fixed (char* name = file)
            {
                var info = new _INFODISPATCH { pszFileName = name, nPage = page };
                int res = new PdfCodec().fltInfo((IntPtr)(&info));
                // The struct was passed by address, so it is copied out only after fltInfo has
                // written into it.
                result = info;
                return res;
            }
        }

        private static int DeletePage(string file, int page)
        {
            fixed (char* name = file)
            {
                var delete = new _DELETEPAGEDISPATCH { pszFileName = name, nPage = page };
                return new PdfCodec().fltDeletePage((IntPtr)(&delete));
            }
        }

        /// <summary>The first bytes of the page's image, decoded: red, green, blue a pixel, top row first.</summary>
        private static byte[] FirstImageBytes(string file, int count)
        {
            using (var document = PdfDocument.Open(file))
            {
                // Single requires page 1 to hold exactly one image. TryGetBytesAsMemory must
                // succeed and gives that image's decoded bytes.
                Assert.True(document.GetPage(1).GetImages().Single().TryGetBytesAsMemory(out var bytes));
                return bytes.Slice(0, count).ToArray();
            }
        }
    }
}
