// Stand-in for the imaging SDK's native exports (outside code, not served): the memory calls do the
// real copy, set, move and compare; the ICC profile load reads the profile file into memory.
using System.IO;
using System.Runtime.InteropServices;
using Leadtools.ColorConversion;
using Leadtools.Codecs;

namespace Leadtools.Internal
{
    public static unsafe class LtSystemExports
    {
        public static void L_MemoryCopy(void* dest, void* src, uint count)
        {
            System.Buffer.MemoryCopy(src, dest, count, count);
        }

        public static void L_MemorySet(void* dest, int c, uint count)
        {
            var d = (byte*)dest;
            for (uint i = 0; i < count; i++) d[i] = (byte)c;
        }

        /// <summary>Copies through overlapping ranges: backwards when the destination lies above the source.</summary>
        public static void L_MemoryMove(void* dest, void* src, uint count)
        {
            byte* d = (byte*)dest, s = (byte*)src;
            if (d > s)
                for (uint i = count; i > 0; i--) d[i - 1] = s[i - 1];
            else
                for (uint i = 0; i < count; i++) d[i] = s[i];
        }

        /// <summary>Zero when the first count bytes are equal, else the difference of the first bytes that differ.</summary>
        public static int L_MemoryCompare(void* buf1, void* buf2, uint count)
        {
            byte* a = (byte*)buf1, b = (byte*)buf2;
            for (uint i = 0; i < count; i++)
                if (a[i] != b[i]) return a[i] - b[i];
            return 0;
        }
    }

    public static unsafe class LtClrExports
    {
        /// <summary>Reads the profile file into memory that the caller frees with Marshal.FreeHGlobal; 1 on success, 0 when the file can't be read.</summary>
        public static int L_LoadICCProfile(char* pszFilename, _ICCPROFILEEXT* pICCProfile, _LOADFILEOPTION* pLoadOptions)
        {
            byte[] bytes;
            try { bytes = File.ReadAllBytes(new string(pszFilename)); }
            catch (IOException) { return 0; }
            pICCProfile->pData = (byte*)Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, (System.IntPtr)pICCProfile->pData, bytes.Length);
            pICCProfile->uDataSize = (uint)bytes.Length;
            return 1;
        }
    }
}
