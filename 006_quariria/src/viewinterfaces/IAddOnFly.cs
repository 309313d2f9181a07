/*
 * Shows text with extra info, returning a bool, and supplies a key.
 */
namespace quariria.viewinterfaces
{
    public interface IAddOnFly
    {
        bool Show(string text, string info);
        string Key();
    }
}
