/*
 * Looks up a string value by its name.
 */
namespace quariria.viewinterfaces
{
    public interface IProperty
    {
        string Get(string name);
    }
}
