/*
 * Debt age bands for bad-debtor filtering: all, current, then first to third.
 */
namespace quariria.fin
{
	public enum BadDebtorsDebtAgeFilters
	{
		All,
		Current,
		First,
		Second,
		Third
	}
}
