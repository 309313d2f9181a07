/*
 * A BinaryWriter that exposes the base seven-bit integer writer publicly. Each byte holds seven
 * value bits, lowest first, with the high bit set when more bytes follow, so 300 is written as
 * 0xAC 0x02.
 */
using System.IO;
using System.Text;

namespace DALVALIX.Xero.OAuth2.License;

internal class BinaryWriter7Bit : BinaryWriter
{
    public BinaryWriter7Bit()
    {
    }

    public BinaryWriter7Bit(Stream output) : base(output)
    {
    }

    public BinaryWriter7Bit(Stream output, Encoding encoding) : base(output, encoding)
    {
    }

    public BinaryWriter7Bit(Stream output, Encoding encoding, bool leaveOpen) : base(output, encoding, leaveOpen)
    {
    }

    public new void Write7BitEncodedInt(int value)
    {
        base.Write7BitEncodedInt(value);
    }
}
