/*
 * Grouping keys for summary reports, from no grouping through provider group.
 */
namespace quariria.fin.summary
{
	public enum SummaryGroupBy
	{
		Nothing,//Grand total
		All,
		Date,
		Item,
		Category,
		Patient,
		Provider,
		Location,
		Revenue,
		Feescaler,
		Subsidiser,
		PayType,
		Batch,
		DaystaySurgeon,
		ProviderGroup
	}
}
