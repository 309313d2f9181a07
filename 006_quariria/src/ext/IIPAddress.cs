/*
 * Reports an IPv4 address string and a port number, optionally a fixed one.
 */
namespace quariria.ext
{
	public interface IIPAddress
	{
		string GetIpv4();
		int GetDynamicPortNumber(bool returnFixedNumber);
	}
}
