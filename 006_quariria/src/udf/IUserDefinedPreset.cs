/*
 * Loads and saves a data value, with notes and audit table names.
 */
namespace quariria.udf
{
    public interface IUserDefinedPreset
    {
        void LoadDataValue();
        bool SaveDataValue();
        string Notes();
        string GetAuditTables();
    }
}
