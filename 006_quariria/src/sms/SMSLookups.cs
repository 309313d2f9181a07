using lanvevel;

namespace quariria.sms
{
    /// <summary>
    /// Look-ups in the SMS tables: the thread a booking's messages are filed in (u_smsthread) and
    /// the outgoing message that a gateway id was given to on delivery (u_smsmessage).
    /// </summary>
    public static class SMS
    {
        /// <summary>
        /// The booking's latest thread, or null when it has none.
        /// </summary>
        public static int? FindThreadByBookingId(int bookingId)
        {
            return DatabaseExtensions.Scaler<int?>(@"
                select max([smsthreadid]) from dbo.u_smsthread where [fk_booking_bookingid] = @bookingid
            ", "@bookingid int", bookingId);
        }

        /// <summary>
        /// The message sent under the gateway id, with its thread's patient and booking, or null.
        /// </summary>
        public static SMSMessage FindByGatewayId(int gatewayId)
        {
            SMSMessage message = null;
            DatabaseExtensions.with(@"
                select top 1 m.[smsmessageid], m.[fk_smsthread_smsthreadid], m.[mobilenumber], m.[message], t.[fk_master_masterid], t.[fk_booking_bookingid]
                from dbo.u_smsmessage m join dbo.u_smsthread t on t.[smsthreadid] = m.[fk_smsthread_smsthreadid]
                where m.[gatewayid] = @gatewayid
                order by m.[smsmessageid] desc
            ", "@gatewayid int", r => message = new SMSMessage(r), gatewayId);
            return message;
        }
    }
}
