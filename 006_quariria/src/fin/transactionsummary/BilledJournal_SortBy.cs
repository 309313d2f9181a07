/*
 * A shorter sort key list plus direction for transaction summaries, using the same type names as
 * fin.summary.
 */
namespace quariria.fin.transactionsummary
{
	public enum SummarySortBy
	{
		Date,
		Item,
		Category,
		Patient,
		Provider,
		Location,
		Revenue,
		HasGST,
		Type
	}

	public enum SummarySortDirection
	{
		Ascending,
		Descending
	}
}
