/*
 * Whether summaries exclude, include or show only deleted entries, plus a Debug option.
 */
namespace quariria.fin.summary
{
	public enum SummaryDeleted
	{
		Exclude,
		Include,
		Only,
		Debug
	}
}
