/*
 * Builds a URL from a module and key, or a URL stub for a carrier.
 */
namespace quariria.ext
{
	public interface IUrlMaker
	{
		string MakeUrl(HISOConstants.HisoModules module, int moduleKey, string formsHost = "Healthlink");
		string GetUrlStub(string carrier);
	}
}
