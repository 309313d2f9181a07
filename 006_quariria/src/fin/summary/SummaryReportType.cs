/*
 * Summary report layouts, from normal and payments through the item analysis variants.
 */
namespace quariria.fin.summary
{
	public enum SummaryReportType
	{
		Normal,
		Payments,
		Condensed,
		Billed,
		ItemAnalysisBilled,
		ItemAnalysisPayments,
		Summary
	}
}
