namespace quariria.ext
{
    /// <summary>
    /// The settings belong to the practice, not to a patient: placeholders are filled from the
    /// host's properties, as BaseCondition does.
    /// </summary>
    class SettingsExportCondition : BaseCondition
    {
    }
}
