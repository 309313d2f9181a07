namespace quariria.ext
{
    /// <summary>
    /// Which preset provider an import falls back to (PE_AddImportProvider's internal flag): the
    /// practice's own or an outside one.
    /// </summary>
    internal enum ProviderType
    {
        ExternalFacility = 0,
        ProviderFacility = 1
    }
}
