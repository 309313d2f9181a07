/*
 * Run, grouping, sort-key and sort-direction choices for bad-debtor reports; AgedDebtorsRunUsing
 * repeats the same four run options in the same order.
 */
namespace quariria.fin
{
	public enum BadDebtorsRunUsing
	{
		DebtorsAndCreditors,
		DebtorsOnly,
		CreditorsOnly,
		DeclineOnly
	}

	public enum BadDebtorsGroupBy
	{
		Providers,
		Debtors,
		Audit
	}

	public enum BadDebtorsSortOption
	{
		OwingBy,
		Provider,
		RevenueAccount,
		Current,
		First,
		Second,
		Third,
		Total
	}

	public enum BadDebtorsSortDirection
	{
		Ascending,
		Descending
	}
}
