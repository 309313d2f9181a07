using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Leadtools;
using Leadtools.Codecs;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using UglyToad.PdfPig.Core;
using PdfReadDocument = UglyToad.PdfPig.PdfDocument;
using PdfWriteDocument = PdfSharp.Pdf.PdfDocument;

// The rest of Module1: the C-runtime and Win32 calls that its helpers forward to, and the PDF filter's
// entry points. Reading hands on to PdfPig, writing to PDFsharp. No served package rasterises a page, so
// a loaded page and a comparison image are blank images of the page's size.
internal unsafe partial class Module1
{
    internal const int SUCCESS = 1;
    internal const int ERROR_FILE_NOT_FOUND = -1;
    internal const int ERROR_FILE_FORMAT = -2;
    internal const int ERROR_PAGE_NOT_FOUND = -3;
    internal const int ERROR_INV_PARAMETER = -4;

    // The C runtime's error numbers that strcpy_s and wcscpy_s return.
    internal const int EINVAL = 22;
    internal const int ERANGE = 34;

    private const int MAX_PATH = 260;
    private const int PointsPerInch = 72;

    // Thread data: the document that info and load open, kept until L_FreeThreadData.
    [ThreadStatic] private static PdfReadDocument threadDocument;

    internal static sbyte* FindSubstring(sbyte* _Str, sbyte* _SubStr)
    {
        for (; ; _Str++)
        {
            sbyte* s = _Str, t = _SubStr;
            while (*t != 0 && *s == *t) { s++; t++; }
            if (*t == 0) return _Str;
            if (*_Str == 0) return null;
        }
    }

    /// <summary>0 when the source and its terminator fit; else the destination is left empty and an error number returned.</summary>
    internal static int strcpy_s(sbyte* _Dest, uint _SizeInBytes, sbyte* _Source)
    {
        if (_Dest == null || _SizeInBytes == 0) return EINVAL;
        if (_Source == null) { *_Dest = 0; return EINVAL; }
        for (uint i = 0; i < _SizeInBytes; i++)
            if ((_Dest[i] = _Source[i]) == 0) return 0;
        *_Dest = 0;
        return ERANGE;
    }

    internal static int wcscpy_s(char* _Dest, uint _SizeInWords, char* _Source)
    {
        if (_Dest == null || _SizeInWords == 0) return EINVAL;
        if (_Source == null) { *_Dest = '\0'; return EINVAL; }
        for (uint i = 0; i < _SizeInWords; i++)
            if ((_Dest[i] = _Source[i]) == '\0') return 0;
        *_Dest = '\0';
        return ERANGE;
    }

    /// <summary>Nonzero when the file was there and is deleted.</summary>
    internal static int DeleteFileW(char* lpFileName)
    {
        string path = new string(lpFileName);
        if (!File.Exists(path)) return 0;
        try { File.Delete(path); return 1; }
        catch (IOException) { return 0; }
        catch (UnauthorizedAccessException) { return 0; }
    }

    /// <summary>
    /// Writes path\pppUUUU.TMP (three prefix characters, the unique number in hex) to lpTempFileName
    /// and returns the number, or 0 on failure. With uUnique 0 it picks a number whose file does not
    /// exist yet and creates the file.
    /// </summary>
    internal static uint GetTempFileNameW(char* lpPathName, char* lpPrefixString, uint uUnique, char* lpTempFileName)
    {
        string prefix = new string(lpPrefixString);
        if (prefix.Length > 3) prefix = prefix.Substring(0, 3);
        uint unique = uUnique != 0 ? uUnique & 0xFFFF : (uint)Environment.TickCount % 0xFFFF + 1;
        string name;
        while (true)
        {
            name = Path.Combine(new string(lpPathName), prefix + unique.ToString("X") + ".TMP");
            if (uUnique != 0) break;
            try { using (new FileStream(name, FileMode.CreateNew)) { } break; }
            catch (IOException) { if (!File.Exists(name)) return 0; }
            unique = unique % 0xFFFF + 1;
        }
        if (name.Length >= MAX_PATH) return 0;
        fixed (char* p = name) memcpy(lpTempFileName, p, (uint)(name.Length + 1) * sizeof(char));
        return unique;
    }

    internal static int fltInfoPDF(_INFODISPATCH* pInfo)
    {
        string fileName = new string(pInfo->pszFileName);
        if (!File.Exists(fileName)) return ERROR_FILE_NOT_FOUND;
        try
        {
            var document = OpenThreadDocument(fileName);
            if (pInfo->nPage < 1 || pInfo->nPage > document.NumberOfPages) return ERROR_PAGE_NOT_FOUND;
            var page = document.GetPage(pInfo->nPage);
            pInfo->nPageCount = document.NumberOfPages;
            pInfo->nWidth = (int)Math.Round(page.Width);
            pInfo->nHeight = (int)Math.Round(page.Height);
            pInfo->nXResolution = pInfo->nYResolution = PointsPerInch;
            return SUCCESS;
        }
        catch (PdfDocumentFormatException) { return ERROR_FILE_FORMAT; }
    }

    /// <summary>Fills the bitmap with a white 24-bit page at 72 dpi; its data goes back through fltFreeDataPDF.</summary>
    internal static int fltLoadPDF(_LOADDISPATCH* pLoad)
    {
        string fileName = new string(pLoad->pszFileName);
        if (!File.Exists(fileName)) return ERROR_FILE_NOT_FOUND;
        try
        {
            var document = OpenThreadDocument(fileName);
            if (pLoad->nPage < 1 || pLoad->nPage > document.NumberOfPages) return ERROR_PAGE_NOT_FOUND;
            var page = document.GetPage(pLoad->nPage);
            _BITMAPHANDLE* bitmap = pLoad->pBitmap;
            memset(bitmap, 0, (uint)sizeof(_BITMAPHANDLE));
            bitmap->Width = (int)Math.Round(page.Width);
            bitmap->Height = (int)Math.Round(page.Height);
            bitmap->BitsPerPixel = 24;
            bitmap->BytesPerLine = (bitmap->Width * 3 + 3) & ~3;
            bitmap->XResolution = bitmap->YResolution = PointsPerInch;
            uint size = (uint)(bitmap->BytesPerLine * bitmap->Height);
            bitmap->Data = (byte*)Marshal.AllocHGlobal((int)size);
            memset(bitmap->Data, 0xFF, size);
            return SUCCESS;
        }
        catch (PdfDocumentFormatException) { return ERROR_FILE_FORMAT; }
    }

    internal static int fltFreeDataPDF(void* data, DATATYPE dataType)
    {
        if (dataType != DATATYPE.DATATYPE_BITMAPDATA) return ERROR_INV_PARAMETER;
        Marshal.FreeHGlobal((IntPtr)data);
        return SUCCESS;
    }

    /// <summary>Closes the document that this thread holds open; flags is not read.</summary>
    internal static void L_FreeThreadData(int flags)
    {
        threadDocument?.Dispose();
        threadDocument = null;
    }

    private static PdfReadDocument OpenThreadDocument(string fileName)
    {
        L_FreeThreadData(0);
        return threadDocument = PdfReadDocument.Open(fileName);
    }

    /// <summary>Writes a one-page PDF holding the 24-bit bitmap, the page sized by the bitmap's resolution.</summary>
    internal static int fltSavePDF(_SAVEDISPATCH* pSave)
    {
        _BITMAPHANDLE* bitmap = pSave->pBitmap;
        if (bitmap->BitsPerPixel != 24 || bitmap->XResolution <= 0 || bitmap->YResolution <= 0) return ERROR_INV_PARAMETER;
        using (var stream = new MemoryStream(ToBmp(bitmap)))
        using (var image = XImage.FromStream(stream))
        using (var document = new PdfWriteDocument())
        {
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(bitmap->Width * (double)PointsPerInch / bitmap->XResolution);
            page.Height = XUnit.FromPoint(bitmap->Height * (double)PointsPerInch / bitmap->YResolution);
            using (var graphics = XGraphics.FromPdfPage(page))
                graphics.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
            document.Save(new string(pSave->pszFileName));
        }
        return SUCCESS;
    }

    /// <summary>Joins the cyan, magenta, yellow and black planes into one RGB image and saves it as fltSavePDF does.</summary>
    internal static int fltSavePDFCMYK(_SAVECMYKARRAYDISPATCH* pSave)
    {
        if (pSave->uBitmapArrayCount != 4) return ERROR_INV_PARAMETER;
        _BITMAPHANDLE** planes = pSave->ppBitmapArray;
        int width = planes[0]->Width, height = planes[0]->Height;
        for (int i = 0; i < 4; i++)
            if (planes[i]->BitsPerPixel != 8 || planes[i]->Width != width || planes[i]->Height != height) return ERROR_INV_PARAMETER;
        var rgb = new byte[width * 3 * height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int k = planes[3]->Data[y * planes[3]->BytesPerLine + x], o = (y * width + x) * 3;
                for (int c = 0; c < 3; c++) // blue from yellow, green from magenta, red from cyan
                    rgb[o + c] = (byte)(255 - Math.Min(255, planes[2 - c]->Data[y * planes[2 - c]->BytesPerLine + x] + k));
            }
        fixed (byte* data = rgb)
        {
            var bitmap = new _BITMAPHANDLE
            {
                Width = width, Height = height, BitsPerPixel = 24, BytesPerLine = width * 3,
                XResolution = planes[0]->XResolution, YResolution = planes[0]->YResolution, Data = data,
            };
            var save = new _SAVEDISPATCH { pszFileName = pSave->pszFileName, pBitmap = &bitmap };
            return fltSavePDF(&save);
        }
    }

    internal static int fltDeletePagePDF(_DELETEPAGEDISPATCH* pDelete)
    {
        string fileName = new string(pDelete->pszFileName);
        if (!File.Exists(fileName)) return ERROR_FILE_NOT_FOUND;
        try
        {
            using (var document = PdfReader.Open(new MemoryStream(File.ReadAllBytes(fileName)), PdfDocumentOpenMode.Modify))
            {
                if (pDelete->nPage < 1 || pDelete->nPage > document.PageCount) return ERROR_PAGE_NOT_FOUND;
                // A PDF holds at least one page.
                if (document.PageCount == 1) return ERROR_INV_PARAMETER;
                document.Pages.RemoveAt(pDelete->nPage - 1);
                document.Save(fileName);
            }
            return SUCCESS;
        }
        catch (Exception e) when (e is PdfSharpException || e is InvalidOperationException) { return ERROR_FILE_FORMAT; }
    }

    /// <summary>Size, bits per pixel and resolution of the first image on the page.</summary>
    internal static int L_GetRasterPdfInfo(char* pszPdfFileName, int nPageNumber, _RASTERPDFINFO* pRasterPdfInfo)
    {
        string fileName = new string(pszPdfFileName);
        if (!File.Exists(fileName)) return ERROR_FILE_NOT_FOUND;
        try
        {
            using (var document = PdfReadDocument.Open(fileName))
            {
                if (nPageNumber < 1 || nPageNumber > document.NumberOfPages) return ERROR_PAGE_NOT_FOUND;
                var image = document.GetPage(nPageNumber).GetImages().FirstOrDefault();
                if (image == null) return ERROR_FILE_FORMAT;
                pRasterPdfInfo->nWidth = image.WidthInSamples;
                pRasterPdfInfo->nHeight = image.HeightInSamples;
                pRasterPdfInfo->nBitsPerPixel = image.BitsPerComponent * image.ColorSpaceDetails.NumberOfColorComponents;
                pRasterPdfInfo->nXResolution = (int)Math.Round(image.WidthInSamples * PointsPerInch / image.Bounds.Width);
                pRasterPdfInfo->nYResolution = (int)Math.Round(image.HeightInSamples * PointsPerInch / image.Bounds.Height);
                return SUCCESS;
            }
        }
        catch (PdfDocumentFormatException) { return ERROR_FILE_FORMAT; }
    }

    /// <summary>
    /// Writes one PNG a page, named after pszOutputImg with _1, _2 … before its extension, of the page's
    /// size at nDPI: white, or clear with bTransparency.
    /// </summary>
    internal static int L_CreateComparisonImages(char* pszInputPdfFile, sbyte* pszOutputImg, int nDPI, int bTransparency)
    {
        string fileName = new string(pszInputPdfFile), output = new string(pszOutputImg);
        if (!File.Exists(fileName)) return ERROR_FILE_NOT_FOUND;
        if (nDPI <= 0) return ERROR_INV_PARAMETER;
        try
        {
            using (var document = PdfReadDocument.Open(fileName))
                foreach (var page in document.GetPages())
                    using (var image = new Bitmap((int)Math.Round(page.Width * nDPI / PointsPerInch), (int)Math.Round(page.Height * nDPI / PointsPerInch), PixelFormat.Format32bppArgb))
                    {
                        image.SetResolution(nDPI, nDPI);
                        using (var graphics = Graphics.FromImage(image))
                            graphics.Clear(bTransparency != 0 ? Color.Transparent : Color.White);
                        image.Save(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(output)),
                            Path.GetFileNameWithoutExtension(output) + "_" + page.Number + Path.GetExtension(output)), ImageFormat.Png);
                    }
            return SUCCESS;
        }
        catch (PdfDocumentFormatException) { return ERROR_FILE_FORMAT; }
    }

    /// <summary>A bottom-up 24-bit BMP file of the top-down bitmap.</summary>
    private static byte[] ToBmp(_BITMAPHANDLE* bitmap)
    {
        tagBITMAPINFOHEADER header;
        memset(&header, 0, (uint)sizeof(tagBITMAPINFOHEADER));
        int stride = (bitmap->Width * 3 + 3) & ~3, offset = 14 + sizeof(tagBITMAPINFOHEADER);
        header.biSize = (uint)sizeof(tagBITMAPINFOHEADER);
        header.biWidth = bitmap->Width;
        header.biHeight = bitmap->Height;
        header.biPlanes = 1;
        header.biBitCount = 24;
        header.biSizeImage = (uint)(stride * bitmap->Height);
        header.biXPelsPerMeter = (int)Math.Round(bitmap->XResolution / 0.0254);
        header.biYPelsPerMeter = (int)Math.Round(bitmap->YResolution / 0.0254);
        var bmp = new byte[offset + header.biSizeImage];
        fixed (byte* p = bmp)
        {
            p[0] = (byte)'B';
            p[1] = (byte)'M';
            *(int*)(p + 2) = bmp.Length;
            *(int*)(p + 10) = offset;
            memcpy(p + 14, (byte*)&header, header.biSize);
            for (int y = 0; y < bitmap->Height; y++)
                memcpy(p + offset + (bitmap->Height - 1 - y) * stride, bitmap->Data + y * bitmap->BytesPerLine, (uint)(bitmap->Width * 3));
        }
        return bmp;
    }
}
