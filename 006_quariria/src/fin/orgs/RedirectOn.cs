/*
 * Redirect choices by kind of amount: none, fee, gap or subsidy.
 */
namespace quariria.fin.orgs
{
	public enum RedirectOn
	{
		None,
		Fee,
		Gap,
		Subsidy
	}
}
