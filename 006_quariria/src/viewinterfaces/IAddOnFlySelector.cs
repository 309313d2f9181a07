/*
 * Returns the IAddOnFly implementation chosen by a type string.
 */
namespace quariria.viewinterfaces
{
    public interface IAddOnFlySelector
    {
        IAddOnFly Get(string type);
    }
}
