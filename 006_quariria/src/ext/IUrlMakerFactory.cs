/*
 * Factory that returns the IUrlMaker implementation callers use.
 */
namespace quariria.ext
{
	public interface IUrlMakerFactory
	{
		IUrlMaker GetUrlMakerObject();
	}
}
