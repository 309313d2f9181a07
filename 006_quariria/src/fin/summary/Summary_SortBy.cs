/*
 * Sort key and direction for summaries; the same type names recur in transactionsummary, so code
 * importing both must qualify them.
 */
namespace quariria.fin.summary
{
	public enum SummarySortBy
	{
		Date,
		Item,
		Category,
		Patient,
		InvoiceNumber,
		Provider,
		Location,
		Revenue,
		PayType,
		HasGST,
		Type,
		Batch,
		DaystaySurgeon,
		Writeoffs,
		Discounts,
		Quotes
	}

	public enum SummarySortDirection
	{
		Ascending,
		Descending
	}
}
