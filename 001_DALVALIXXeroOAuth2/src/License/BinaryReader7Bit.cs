/*
 * A BinaryReader that lets callers outside the class use the base seven-bit variable-length
 * integer reader, which reads the format BinaryWriter7Bit writes.
 */
using System.IO;
using System.Text;

namespace DALVALIX.Xero.OAuth2.License
{
    internal class BinaryReader7Bit : BinaryReader
    {
        public new int Read7BitEncodedInt()
        {
            return base.Read7BitEncodedInt();
        }

        public BinaryReader7Bit(Stream input) : base(input)
        {
        }

        public BinaryReader7Bit(Stream input, Encoding encoding) : base(input, encoding)
        {
        }

        public BinaryReader7Bit(Stream input, Encoding encoding, bool leaveOpen) : base(input, encoding, leaveOpen)
        {
        }
    }
}
