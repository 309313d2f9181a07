/*
 * Item type filter values, numbered from Services = 1 through Chargeable = 13.
 */
namespace quariria.fin
{
	public enum ItemTypeFilter
	{
		Services = 1,
		NotUsed,
		Immunisation,
		Materials,
		Prostheses,
		AccommodationBand,
		TheatreBand,
		ProcPercentage,
		DRG,
		CaseBase,
		Dental,
		All,
		Chargeable
	}
}
