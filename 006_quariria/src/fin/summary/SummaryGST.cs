/*
 * GST filter choices: all, inclusive only, exclusive only, or either of these with GST.
 */
namespace quariria.fin.summary
{
	public enum SummaryGST
	{
		All,
		InclusiveOnly,
		ExclusiveOnly,
		InclusiveAndGST,
		ExclusiveAndGST
	}
}
