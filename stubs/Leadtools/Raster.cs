// Stand-in for the imaging SDK's raster types (outside code, not served): the bitmap handle the engine
// passes to a filter, and the Win32 device-independent bitmap headers.
namespace Leadtools
{
    /// <summary>A top-down bitmap: Height rows of BytesPerLine bytes at Data (24 bits: blue, green, red; 8 bits: one grey or plane value).</summary>
    public unsafe struct _BITMAPHANDLE
    {
        public int Width;
        public int Height;
        public int BitsPerPixel;
        public int BytesPerLine;
        public int XResolution;
        public int YResolution;
        public byte* Data;
    }

    public struct tagBITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    public struct tagBITMAPINFO
    {
        public tagBITMAPINFOHEADER bmiHeader;
    }
}
