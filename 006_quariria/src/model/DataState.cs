namespace quariria.model
{
    /// <summary>
    /// Values of the [status] column that DataItem.Status holds.
    /// </summary>
    public static class DataState
    {
        public const byte Deleted = 2;
    }

    public static class StatusValue
    {
        public const byte NORMAL = 0;
        public const byte DELETED = 2;
    }

    /// <summary>
    /// Values of u_item.[type] that are billed (see fin.ItemTypeFilter: 1 services, 4 materials).
    /// </summary>
    public enum ItemType
    {
        Item = 1,
        AdditionalCharge = 2,
        DispensedProducts = 4
    }

    /// <summary>
    /// Encryption of the secrets stored in the database (activation codes, keys, passwords): the
    /// same cipher as helpers.Encryption.
    /// </summary>
    public static class SecureData
    {
        public static string EncryptString(string plain)
        {
            return helpers.Encryption.Encrypt(plain);
        }

        public static string DecryptString(string encrypted)
        {
            return helpers.Encryption.Decrypt(encrypted);
        }
    }
}
