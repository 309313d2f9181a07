namespace quariria.ext
{
    /// <summary>
    /// An exported record's RECORDSTATUS: its [status] column, 0 for an active record.
    /// </summary>
    internal enum RecordStatus : byte
    {
        Active = 0
    }
}
