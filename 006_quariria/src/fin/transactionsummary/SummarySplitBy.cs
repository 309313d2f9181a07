/*
 * Split choices for transaction summaries, with the same members as AgedDebtorsSplitBy.
 */
namespace quariria.fin.transactionsummary
{
	public enum SummarySplitBy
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
}
