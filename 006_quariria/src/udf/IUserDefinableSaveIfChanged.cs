/*
 * Exposes a read-write Changed flag for user-definable items.
 */
namespace quariria.udf
{
    public interface IUserDefinableSaveIfChanged
    {
        bool Changed { get; set; }
    }
}
