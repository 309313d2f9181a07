// Stand-in for the imaging SDK's codecs engine (outside code, not served): the base class and interface
// through which the engine calls a file-format filter, and the dispatch blocks it hands the filter,
// carrying only the fields that part 002's PDF filter reads and writes.
using System;

namespace Leadtools.Codecs
{
    /// <summary>A filter overrides the operations its format supports; the others are not supported.</summary>
    public abstract class DefaultCodec
    {
        public virtual int fltInfo(IntPtr dispatch) { throw new NotSupportedException(); }
        public virtual int fltLoad(IntPtr dispatch) { throw new NotSupportedException(); }
        public virtual int fltSave(IntPtr dispatch) { throw new NotSupportedException(); }
        public virtual int fltDeletePage(IntPtr dispatch) { throw new NotSupportedException(); }
        public virtual int fltSaveCMYKArray(IntPtr dispatch) { throw new NotSupportedException(); }
        public virtual int fltFreeData(IntPtr data, int dataType) { throw new NotSupportedException(); }
    }

    public unsafe interface IPdfCodec
    {
        int CreateComparisonImages(char* pszInputPdfFile, sbyte* pszOutputImg, int nDPI, int bTransparency);
        int L_GetRasterPdfInfo(IntPtr pszPdfFileName, int nPageNumber, IntPtr pRasterPdfInfo);
    }

    /// <summary>What the filter hands back for the engine to free through fltFreeData.</summary>
    public enum DATATYPE
    {
        DATATYPE_BITMAPDATA = 1,
    }

    /// <summary>In: file name and 1-based page. Out: page count, the page's size in pixels and its resolution.</summary>
    public unsafe struct _INFODISPATCH
    {
        public char* pszFileName;
        public int nPage;
        public int nPageCount;
        public int nWidth;
        public int nHeight;
        public int nXResolution;
        public int nYResolution;
    }

    /// <summary>In: file name, 1-based page and the bitmap to fill.</summary>
    public unsafe struct _LOADDISPATCH
    {
        public char* pszFileName;
        public int nPage;
        public _BITMAPHANDLE* pBitmap;
    }

    /// <summary>In: file name and the bitmap to save as a one-page PDF.</summary>
    public unsafe struct _SAVEDISPATCH
    {
        public char* pszFileName;
        public _BITMAPHANDLE* pBitmap;
    }

    /// <summary>In: file name and 1-based page to delete.</summary>
    public unsafe struct _DELETEPAGEDISPATCH
    {
        public char* pszFileName;
        public int nPage;
    }

    /// <summary>In: file name and the cyan, magenta, yellow and black planes (8-bit bitmaps of one size).</summary>
    public unsafe struct _SAVECMYKARRAYDISPATCH
    {
        public char* pszFileName;
        public _BITMAPHANDLE** ppBitmapArray;
        public uint uBitmapArrayCount;
    }

    /// <summary>Out: size and bits per pixel of the image that fills a raster PDF page, and its resolution.</summary>
    public struct _RASTERPDFINFO
    {
        public int nWidth;
        public int nHeight;
        public int nBitsPerPixel;
        public int nXResolution;
        public int nYResolution;
    }

    public struct _LOADFILEOPTION { }
}
