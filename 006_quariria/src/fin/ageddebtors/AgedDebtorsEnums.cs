/*
 * Option sets for the aged-debtors report: what to run, how to group, split and sort, which
 * debtors and age bands to include, and which kind each output line is. RunUsing, FilterBy and
 * DebtAgeFilters repeat the bad-debtor enums member for member, so their values line up.
 */
namespace quariria.fin.ageddebtors
{
	public enum AgedDebtorsRunUsing
	{
		DebtorsAndCreditors,
		DebtorsOnly,
		CreditorsOnly,
		DeclineOnly
	}

	public enum AgedDebtorsGroupBy
	{
		Revenue,
		Location,
		Provider,
		ProviderName,
		Debtor,
		Audit,
		None
	}

	public enum AgedDebtorsSplitBy
	{
		Nothing,
		DebtorType,
		Item,
		Category,
		Provider,
		ProviderName,
		Location,
		Revenue
	}

	public enum AgedDebtorsSortBy
	{
		Debtor,
		Provider,
		Location,
		Revenue,
		Current,
		First,
		Second,
		Third,
		Total
	}

	public enum AgedDebtorsSortDirection
	{
		Ascending,
		Descending
	}

	public enum AgedDebtorsFilterBy
	{
		All,
		Patients,
		Organisations,
		One,
		Current
	}

	public enum AgedDebtorsDebtAgeFilters
	{
		All,
		Current,
		First,
		Second,
		Third
	}

	public enum AgedDebtorsLineType
	{
		SubTotals,
		Spacer3,
		Headings,
		Details,
		Spacer4
	}
}
