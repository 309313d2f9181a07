/*
 * Checks ClassifyReply's mapping from reply text and the booking's current status to a new notify
 * status, with the practice's auto-cancel setting supplied as a callback.
 */
using System;
using quariria.sms;
using Xunit;

namespace quariria.Tests
{
    // Replies to an appointment reminder, classified as SMSMessageIncoming.Save does.
    public class SmsTests
    {
        /// <summary>
        /// Defaults model a booking still at Sent with auto-cancel off; the setting is a delegate
        /// so a test can see whether it is read.
        /// </summary>
        private static SMSNotifyStatus Classify(string reply, bool autoCancel = false, SMSNotifyStatus booking = SMSNotifyStatus.Sent)
            => SMSMessageIncoming.ClassifyReply(reply, booking, () => autoCancel);

        [Theory]
        [InlineData("No", SMSNotifyStatus.Declined)]
        [InlineData("  'n'  ", SMSNotifyStatus.Declined)]
        [InlineData("Sorry I can't make it", SMSNotifyStatus.Declined)]
        [InlineData("Yes", SMSNotifyStatus.Accepted)]
        [InlineData("y", SMSNotifyStatus.Accepted)]
        [InlineData("OK thanks, see you then", SMSNotifyStatus.Accepted)]
        [InlineData("nothing to add", SMSNotifyStatus.UnknownReply)]
        [InlineData("Who is this?", SMSNotifyStatus.UnknownReply)]
        public void ReplyIsClassified(string reply, SMSNotifyStatus expected)
        {
            // Padded, quoted or lower-case replies and whole sentences are classified too; text
            // matching neither side gives UnknownReply while the booking is at Sent.
            Assert.Equal(expected, Classify(reply));
        }

        [Fact]
        public void DeclineCancelsOnlyWhenThePracticeAutoCancels()
        {
            Assert.Equal(SMSNotifyStatus.DeclinedAndPendingCancelled, Classify("cancel please", autoCancel: true));
            // The setting is looked up for a decline only.
            Assert.Equal(SMSNotifyStatus.Accepted, SMSMessageIncoming.ClassifyReply("yes", SMSNotifyStatus.Sent, () => throw new InvalidOperationException()));
        }

        [Fact]
        public void UnclearReplyLeavesAnAnsweredBookingAlone()
        {
            // An unclear reply to a booking already accepted or declined gives None, yet a clear
            // yes still turns a decline into Accepted.
            Assert.Equal(SMSNotifyStatus.None, Classify("what time again?", booking: SMSNotifyStatus.Accepted));
            Assert.Equal(SMSNotifyStatus.None, Classify("what time again?", booking: SMSNotifyStatus.Declined));
            Assert.Equal(SMSNotifyStatus.Accepted, Classify("yes after all", booking: SMSNotifyStatus.Declined));
        }
    }
}
