/*
 * Factory that returns the IModuleSpecificUrl object to callers.
 */
namespace quariria.ext
{
	public interface IModuleSpecificUrlFactory
	{
		IModuleSpecificUrl GetModuleSpecificObject();
	}
}
