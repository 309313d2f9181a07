namespace quariria.sms
{
    /// <summary>
    /// Members have no explicit values, so inserting or reordering one shifts every stored status
    /// after it.
    /// </summary>
    public enum SMSNotifyStatus
    {
        None,  // (Nothing)
        Sent,  // Notified
        Error, // Comms Error
        Accepted, // Yes
        UnknownReply,
        Declined,  // No
        DeclinedAndPendingCancelled // No & pending appts cancelled.
    };

    public enum SMSMessageDirection { Outgoing, Incoming };   

    /// <summary>
    /// Order matters because the numeric value is what the Status column holds; append new members
    /// only.
    /// </summary>
    public enum SMSMessageStatus   // Maps to TblSMS.Status
    {
        /// <summary>
        /// Initial is never persisted, so it should not be read back from storage.
        /// </summary>
        Initial, // Not yet sent - for information purposes - not saved in the db.
        Queued,
        Delivered, // = Actioned, acted upon
        Received, // = Incoming message
        Failed ,
        Waiting // Same as Queued but waiting for another message type to send first.

    };
}
