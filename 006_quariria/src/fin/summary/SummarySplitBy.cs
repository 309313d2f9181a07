/*
 * Split choices for summaries, from nothing through provider group.
 */
namespace quariria.fin.summary
{
	public enum SummarySplitBy
	{
		Nothing,
		Category,
		Provider,
		Revenue,
		Location,
		ProviderGroup
	}
}
