/*
 * Line kinds for transaction summaries, without the GST totals rows.
 */
namespace quariria.fin.transactionsummary
{
	public enum SummaryLineType
	{
		SubTotals,
		Spacer3,
		Headings,
		Details,
		Spacer4
	}
}
