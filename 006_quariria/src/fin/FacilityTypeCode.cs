/*
 * Kinds of facility: public or private hospital, private or public day facility, or other.
 */
namespace quariria.fin
{
	public enum FacilityTypeCode
	{
		PublicHospital,
		PrivateHospital,
		PrivateDayFacility,
		PublicDayFacility,
		Other
	}
}
