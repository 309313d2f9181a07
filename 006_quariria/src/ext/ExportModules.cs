/*
 * Lists export sections as single-bit flags on a long, so any set of sections combines into one
 * value, e.g. Demographics (0x40) | CurrentRx (0x100) = 0x140.
 */
using System;

namespace quariria.ext
{
	/// <summary>
	/// Bit flags that can be combined. ELLERAVersion is zero, so it can never be tested with HasFlag.
	/// </summary>
	[Flags]
	public enum ExportModules : long
	{
		ELLERAVersion = 0x0000,
		ELLERAProduct = 0x0001,
		Practice = 0x0002,
		BPSEHRV2 = 0x0004,

		ExportDate = 0X0008,
		Email = 0X0010,
		EntireRecord = 0X0020,

		Demographics = 0X0040,
		ClinicalDetails = 0X0080,
		CurrentRx = 0X0100,
		FamilyHistory = 0X0200,
		SocialHistory = 0X0400,
		Reactions = 0X0800,
		PastHistory = 0X1000,
		Immunisations = 0X2000,
		Investigations = 0X4000,
		Requests = 0X8000,
		CorrespondenceIn = 0X10000,
		CorrespondenceOut = 0X20000,
		Visits = 0X40000,
		Observations = 0X80000,
		FamilyHistoryDetails = 0X100000,
		OccupationHistory = 0X200000,
		AlcoholHistory = 0X400000,
		TobaccoHistory = 0X800000,
		Reminders = 0X1000000,
		Prescriptions = 0X2000000,
		ScriptItems = 0X4000000,
		ClinicalImages = 0X8000000,
		Actions = 0X10000000,

		InvestigationValues = 0X20000000,
		ADFOccupation = 0X40000000,
		PapSmears = 0X80000000,
		/// <summary>
		/// From here the values pass 32 bits, which is why the enum is based on long;
		/// ObstetricHistory is bit 32.
		/// </summary>
		ObstetricHistory = 0x100000000,
		Births = 0x200000000,
		AntenatalVisits = 0x400000000,
		RemindersSent = 0x800000000
	}
}
