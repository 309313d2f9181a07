/*
 * How items are picked for a bad-debtor report: all, category, range or match.
 */
namespace quariria.fin
{
	public enum BadDebtorsItemSelection
	{
		All,
		Category,
		Range,
		Match
	}
}
