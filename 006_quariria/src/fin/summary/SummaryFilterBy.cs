/*
 * Debtor filter choices for summaries: the bad-debtor set plus None.
 */
namespace quariria.fin.summary
{
	public enum SummaryFilterBy
	{
		All,
		Patients,
		Organisations,
		One,
		Current,
		None
	}
}
