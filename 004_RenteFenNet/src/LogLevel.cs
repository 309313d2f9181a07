namespace RenteFen.Net
{
    /// <summary>
    /// Values are ordered by severity; Write compares them with &gt;=, so Detailed (0) passes only
    /// when the current level is Detailed, and ExceptionOnly (2) always passes.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Log everything being done.
        /// </summary>
        Detailed,
        /// <summary>
        /// Normal operations are an average amount of logging written.
        /// </summary>
        Normal,
        /// <summary>
        /// Only log exceptions that happen in RenteFen.
        /// </summary>
        ExceptionOnly
    }
}
