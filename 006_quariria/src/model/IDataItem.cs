/*
 * Column kinds for list views, plus parameterless event delegate types; each delegate returns void
 * except BeforeSelectedChangedDelegate, which returns bool.
 */
namespace quariria.model
{
	public enum ColumnType
	{
		Text,
		Combo,
		Expand,
		CheckBox,
		Image
	}

	public delegate void SelectedChangedDelegate();

	public delegate void ModifyDelegate();

	public delegate void ExpandedDelegate();

	public delegate void DataChangedDelegate();

	public delegate void CountChangedDelegate();

	public delegate void ColumnsChangedDelegate();

	public delegate void BeginUpdateDelegate();

	public delegate void EndUpdateDelegate();

	public delegate void DataItemSelectedDelegate();

	public delegate bool BeforeSelectedChangedDelegate();
}
