/*
 * Routes C-runtime-style memory and string calls and the PDF filter entry points of the codec
 * framework onto native export functions. The Module1 overloads give each pointer type its own
 * memset, memcpy, memmove or memcmp, and pass the pointers and count straight to LtSystemExports.
 * The strcpy_s and wcscpy_s overloads cast typed buffers to plain character pointers and supply a
 * fixed size. PdfCodec receives dispatch blocks as IntPtr values, casts each to the matching
 * native structure and hands it to a Module1 PDF function, then for info, load and free-data calls
 * it also frees per-thread data before returning the status code.
 */
using System;
using System.Security;
using System.Runtime.CompilerServices;
using Leadtools.Internal;
using System.Security.Permissions;

using Leadtools.Codecs;
using Leadtools;
using Leadtools.ColorConversion;
using Leadtools.Codecs.Fax;

internal unsafe partial class Module1
    {
        /// <summary>
        /// Passes the filename, the profile destination and the load options unchanged to the
        /// exported loader, and returns its status code as it is.
        /// </summary>
        internal static int L_LoadICCProfile(char* pszFilename, _ICCPROFILEEXT* pICCProfile, _LOADFILEOPTION* pLoadOptions)
        {
            return LtClrExports.L_LoadICCProfile(pszFilename, pICCProfile, pLoadOptions);
        }


        /// <summary>
        /// The memcpy overloads differ only in pointer types. The count is passed unchanged and is
        /// never multiplied by the size of the pointed-to type, so the caller computes it in
        /// whatever units L_MemoryCopy expects.
        /// </summary>
        internal static void memcpy(_PDF_PS_PAGE* dest, _PDF_PS_PAGE* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        internal static void memcpy(_PDF_MEDIA** dest, _PDF_MEDIA** src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        internal static void memcpy(sbyte* dest, sbyte* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        /// <summary>
        /// The fill value c is forwarded as an int. Having one overload per struct pointer type
        /// lets each structure be cleared without a cast at the call site.
        /// </summary>
        internal static void memset(_LEAD_PS_DOCUMENT_STRUCTURE* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        /// <summary>
        /// Calls L_MemoryMove rather than L_MemoryCopy, so callers whose source and destination
        /// ranges may overlap use this overload.
        /// </summary>
        internal static void memmove(sbyte* dest, sbyte* src, uint count)
        {
            LtSystemExports.L_MemoryMove(dest, src, count);
        }

        /// <summary>
        /// Forwards to FindSubstring so code written against the C runtime name keeps compiling unchanged.
        /// </summary>
        internal static sbyte* strstr(sbyte* _Str, sbyte* _SubStr)
        {
            return FindSubstring(_Str, _SubStr);
        }
        internal static void memset(tagBITMAPINFOHEADER* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memset(_BITMAPHANDLE* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memset(byte* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memcpy(byte* dest, byte* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        internal static void memset(IMAGE_S* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memcpy(_RASTERIZEDOCOPTIONS* dest, _RASTERIZEDOCOPTIONS* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        internal static void memset(_RASTERIZEDOCOPTIONS* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memset(sbyte* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }

        /// <summary>
        /// The size argument 528 is fixed here, so every copy into an a.da buffer uses the same
        /// limit whatever the caller passes. This constant must stay in step with the size of a.da.
        /// </summary>
        internal static int strcpy_s(a.da* _Dest, sbyte* _Source)
        {
            return strcpy_s((sbyte*)_Dest, (uint)528, (sbyte*)_Source);
        }
        internal static void memset(int* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        /// <summary>
        /// Follows the same pattern for wide strings: a.db is cast to char* and 260 is passed as
        /// the size argument.
        /// </summary>
        internal static int wcscpy_s(a.db* _Dest, char* _Source)
        {
            return wcscpy_s((char*)_Dest, (uint)260, (char*)_Source);
        }
        internal static void memset(_PDFPIPELENDATA* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memcpy(void* dest, _PDFPIPELENDATA* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        internal static void memset(tagBITMAPINFO* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memset(char* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        /// <summary>
        /// The a.de buffer gets its own fixed size of 1326. Each typed overload carries a separate
        /// constant.
        /// </summary>
        internal static int strcpy_s(a.de* _Dest, sbyte* _Source)
        {
            return strcpy_s((sbyte*)_Dest, (uint)1326, (sbyte*)_Source);
        }
        internal static void memcpy(char* dest, char* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        internal static void memset(_DOCUMENT* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memset(page* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        /// <summary>
        /// The a.ds overload uses 257, while a.df below uses 256, so these two buffer types are not
        /// interchangeable even though their sizes are close.
        /// </summary>
        internal static int strcpy_s(a.ds* _Dest, sbyte* _Source)
        {
            return strcpy_s((sbyte*)_Dest, (uint)257, (sbyte*)_Source);
        }
        internal static void memcpy(sbyte* dest, void* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        internal static void memcpy(_XREFENTRY* dest, _XREFENTRY* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        internal static int strcpy_s(a.fa* _Dest, sbyte* _Source)
        {
            return strcpy_s((sbyte*)_Dest, (uint)1056, (sbyte*)_Source);
        }
        internal static void memset(_CONVERSION_PARAMS* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static int strcpy_s(a.df* _Dest, sbyte* _Source)
        {
            return strcpy_s((sbyte*)_Dest, (uint)256, (sbyte*)_Source);
        }
        internal static void memset(_FILEJBIG2OPTIONS* dest, int c, uint count)
        {
            LtSystemExports.L_MemorySet(dest, c, count);
        }
        internal static void memcpy(byte* dest, sbyte* src, uint count)
        {
            LtSystemExports.L_MemoryCopy(dest, src, count);
        }
        /// <summary>
        /// Returns L_MemoryCompare's result directly, so callers test its sign or compare it with
        /// zero as they would a memcmp result.
        /// </summary>
        internal static int memcmp(byte* dest, byte* src, uint count)
        {
            return LtSystemExports.L_MemoryCompare(dest, src, count);
        }
        /// <summary>
        /// Both file helpers forward to the wide-character variants, so every path and prefix
        /// argument must be a UTF-16 char pointer.
        /// </summary>
        internal static int DeleteFile(char* lpFileName) { return DeleteFileW(lpFileName); }
        internal static uint GetTempFileName(char* lpPathName, char* lpPrefixString, uint uUnique, char* lpTempFileName) { return GetTempFileNameW(lpPathName, lpPrefixString, uUnique, lpTempFileName); }
    }

namespace Leadtools.Codecs.Pdf
{
    /// <summary>
    /// The empty constructor leaves no state to set up, so each member's result depends only on its
    /// arguments and the native calls it forwards to.
    /// </summary>
    internal class PdfCodec : DefaultCodec, IPdfCodec
    {
        public PdfCodec()
        {
        }

        #region IPdfCodec Members
        public unsafe virtual int CreateComparisonImages(char* pszInputPdfFile, sbyte* pszOutputImg, int nDPI, int bTransparency)
        {
            return Module1.L_CreateComparisonImages(pszInputPdfFile, pszOutputImg, nDPI, bTransparency);
        }

        public unsafe virtual int L_GetRasterPdfInfo(IntPtr pszPdfFileName, int nPageNumber, IntPtr pRasterPdfInfo)
        {
            // Each IntPtr is unwrapped with ToPointer and reinterpreted as a wide filename or as a
            // _RASTERPDFINFO block. No check is made here, so a zero IntPtr reaches Module1 as a
            // null pointer.
            return Module1.L_GetRasterPdfInfo((char*)pszPdfFileName.ToPointer(), nPageNumber, (_RASTERPDFINFO*)pRasterPdfInfo.ToPointer());
        }

        #endregion

        #region DefaultCodec Members

        public unsafe override int fltInfo(IntPtr dispatch)
        {
            // The result is saved before L_FreeThreadData runs, so thread data is freed whatever
            // fltInfoPDF returned, failure codes included.
            int res = Module1.fltInfoPDF((_INFODISPATCH*)dispatch.ToPointer());
            Module1.L_FreeThreadData(0);
            return res;
        }

        public unsafe override int fltLoad(IntPtr dispatch)
        {
            // Load follows the same order as info: it captures the status, frees per-thread data,
            // then returns the saved status.
            int res = Module1.fltLoadPDF((_LOADDISPATCH*)dispatch.ToPointer());
            Module1.L_FreeThreadData(0);
            return res;
        }

        public unsafe override int fltSave(IntPtr dispatch)
        {
            // Unlike info, load and free-data, the save, delete-page and CMYK-save paths return
            // the Module1 result directly without calling L_FreeThreadData.
            return Module1.fltSavePDF((_SAVEDISPATCH*)dispatch.ToPointer());
        }

        public unsafe override int fltDeletePage(IntPtr dispatch)
        {
            return Module1.fltDeletePagePDF((_DELETEPAGEDISPATCH*)dispatch.ToPointer());
        }

        public unsafe override int fltSaveCMYKArray(IntPtr dispatch)
        {
            return Module1.fltSavePDFCMYK((_SAVECMYKARRAYDISPATCH*)dispatch.ToPointer());
        }

        public unsafe override int fltFreeData(IntPtr data, int dataType)
        {
            // The framework passes dataType as an int, and it is cast to DATATYPE with no range
            // check before fltFreeDataPDF releases the data. Thread data is freed afterwards, as
            // in fltInfo.
            int res = Module1.fltFreeDataPDF(data.ToPointer(), (DATATYPE)dataType);
            Module1.L_FreeThreadData(0);

            return res;
        }
        #endregion

    }

    
}
