/*
 * Which debtors a bad-debtor report covers: all, patients, organisations, one or current.
 */
namespace quariria.fin
{
	public enum BadDebtorsFilterBy
	{
		All,
		Patients,
		Organisations,
		One,
		Current
	}
}
