/*
 * Holds a key and an IV as byte arrays, both starting empty rather than null.
 */
namespace DALVALIX.Xero.OAuth2.Internal
{
    using System;

    internal class KeyInfo
    {
        public byte[] Key { get; set; } = Array.Empty<byte>();

        public byte[] IV { get; set; } = Array.Empty<byte>();
    }
}
