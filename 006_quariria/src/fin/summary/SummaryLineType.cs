/*
 * Kinds of line in a summary report, including rows for GST totals.
 */
namespace quariria.fin.summary
{
	public enum SummaryLineType
	{
		Totals,
		TotalsGST,
		SubTotals,
		SubTotalsGST,
		Spacer3,
		Headings,
		Details,
		Spacer4
	}
}
