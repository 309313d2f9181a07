// Stand-in for the imaging SDK's format types (outside code, not served) that part 002 only clears or
// copies through pointers: the PDF engine's working structures, the JBIG2 options and the ICC profile.
namespace Leadtools.Codecs
{
    public struct _PDF_PS_PAGE { }
    public struct _PDF_MEDIA { }
    public struct _LEAD_PS_DOCUMENT_STRUCTURE { }
    public struct _PDFPIPELENDATA { }
    public struct _DOCUMENT { }
    public struct page { }
    public struct _XREFENTRY { }
    public struct _CONVERSION_PARAMS { }
    public struct IMAGE_S { }
    public struct _RASTERIZEDOCOPTIONS { }
}

namespace Leadtools.Codecs.Fax
{
    public struct _FILEJBIG2OPTIONS { }
}

namespace Leadtools.ColorConversion
{
    /// <summary>A loaded profile: its bytes in unmanaged memory.</summary>
    public unsafe struct _ICCPROFILEEXT
    {
        public byte* pData;
        public uint uDataSize;
    }
}
