/*
 * Names settings export sections. Despite the Flags attribute, the values are consecutive
 * integers, not single bits: ELLERAProduct (1) | ELLERAVersion (2) gives 3, which is
 * ELLERALicensee, and BPSEHRV2 is 0. Each value therefore identifies a section only when compared
 * whole.
 */
using System;

namespace quariria.ext
{
	[Flags]
	public enum SettingsExportModules: long
	{
		BPSEHRV2 = 0x0000,
		ELLERAProduct = 0x0001,
		ELLERAVersion = 0x0002,
		ELLERALicensee = 0x0003,
		ExportDate = 0X0004,
		ProviderTypes = 0X0005,
		Revenues = 0X0006,
		Facilities = 0X0007,
		Units = 0X0008,
		LocationCertifications = 0X0009,
		Providers = 0X000A,
		ProviderSettings = 0X000B,
		Organisations = 0X000C,
		AssociatedOrganisations = 0X000D,
		DefaultFinSetupRules = 0X000E,
		ProviderHealthFunds = 0X000F,
		HealthFundContracts = 0X0010,
		SecurityGroups = 0X0011,
		UserPreferences = 0X0012,
		PracticePreferences = 0X0013,
		FinancialPreferences = 0X0014,
		DaystayPreferences = 0X0015,
		WorkstationPreferences = 0X0016,
		PayTypes = 0X0017,
		ProviderAllowUsers = 0X0018,
		CommTypes = 0X0019,
		Autotexts = 0X001A,
		AbsetupSettings = 0X001B,
		Abtypes = 0X001C,
		AbtypeRules = 0X001D,
		Abpageowners = 0X001E,
		AbpageownersAutotext = 0X001F,
		AbpageownerGroups = 0X0020,
		Abshifts = 0X0021,
		Shifts = 0x0022,
		VisualAcuities = 0x0023,
		Self = 0x0024,
		ALL = 0x0025,
		HealthPlus = 0x0026,
	}
}
