/*
 * Numbers the row element kinds of a settings export from 0 to 26, mostly singular forms of
 * SettingsExportModules names. Because the numbers are explicit, reordering members does not
 * change them.
 */
namespace quariria.ext
{
	internal enum SettingsExportXmlRowNodes
	{
		ProviderType = 0,
		Revenue = 1,
		Facility = 2,
		Unit = 3,
		LocationCertification = 4,
		Provider = 5,
		ProviderSetting = 6,
		Organisation = 7,
		AssociatedOrganisation = 8,
		DefaultFinSetupRule = 9,
		ProviderHealthFund = 10,
		HealthFundContract = 11,
		SecurityGroup = 12,
		UserPreference = 13,
		WorkstationPreference = 14,
		PayType = 15,
		ProviderAllowUser = 16,
		CommType = 17,
		Autotext = 18,
		Abtype = 19,
		AbtypeRule = 20,
		Abpageowner = 21,
		AbpageownerAutotext = 22,
		AbpageownerGroup = 23,
		Abshift = 24,
		Shift = 25,
		VisualAcuity = 26
	}
}
