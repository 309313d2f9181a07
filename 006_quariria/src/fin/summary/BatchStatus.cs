/*
 * Batch status choices for summaries, ending with an All option.
 */
namespace quariria.fin.summary
{
	public enum BatchStatus
	{
		Declines,
		Owing,
		InCompleteResubmitted,
		UnprocessedDeclines,
		Payments,
		Non_Transmitted,
		All
	}
}
