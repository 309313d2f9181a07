namespace quariria.fin.orgs
{
    /// <summary>
    /// The [status] of an organisation as the pick lists test it. The items keep their status as
    /// the byte DataItem.Status, so this converts to and from it: (UNIT_STATUS)b reads a stored
    /// byte, and Status == UNIT_STATUS.CURRENT compares with one.
    /// </summary>
    public struct UNIT_STATUS
    {
        public static readonly UNIT_STATUS CURRENT = new UNIT_STATUS(0);

        private readonly byte _value;

        private UNIT_STATUS(byte value)
        {
            _value = value;
        }

        public static explicit operator UNIT_STATUS(byte value) => new UNIT_STATUS(value);

        public static implicit operator byte(UNIT_STATUS status) => status._value;
    }
}
