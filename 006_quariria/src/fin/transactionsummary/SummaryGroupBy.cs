/*
 * Grouping choices for transaction summaries, starting with Audit as 0.
 */
namespace quariria.fin.transactionsummary
{
	public enum SummaryGroupBy
	{
		Audit,
		All,
		Date,
		Item,
		Category,
		Payee,
		Provider,
		ProviderName,
		Location,
		Revenue
	}
}
