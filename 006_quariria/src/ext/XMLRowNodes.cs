/*
 * Export row element kinds, numbered implicitly from Patient = 0 up to K10 = 40, so inserting a
 * member shifts every later value.
 */
namespace quariria.ext
{
	internal enum XmlRowNodes
	{
		Patient = 0,
		Medication,
		FamilyHistoryRecord,
		FamilyHistoryDetail,
		Occupation,
		AlcoholRecord,
		TobaccoRecord,
		Reaction,
		Condition,
		Request,
		Reminder,
		Prescription,
		ScriptItem,
		Observation,
		Investigation,
		Result,
		ADFRecord,
		Smear,
		Pregnancy,
		Birth,
		AntenatalVisit,
		Immunisation,
		ClinicalDetails,
		Email,
		Visit,
		Image,
		Document,
		Action,
		Correspondence,
		DocumentPage,
		SentReminder,
		Reason,
		Parameter,
		EPCReport,
		ObsGynDetail,
		DiabetesValue,
		Assessment,
		Examination,
		INRRecord,
		INRValue,
		K10
	}
}
