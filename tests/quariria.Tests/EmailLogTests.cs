/*
 * Checks that the ToEml extension turns a MailMessage into bytes whose UTF-8 text holds the
 * Subject and To headers and the body.
 */
using System.Net.Mail;
using System.Text;
using quariria.communications;
using Xunit;

namespace quariria.Tests
{
    public class EmailLogTests
    {
        [Fact]
        public void MailMessageIsStoredAsEml()
        {
            var message = new MailMessage("clinic@example.org", "patient@example.org", "Your appointment", "Tuesday at 10");

            // The bytes are decoded as UTF-8 only so that the plain header and body text can be
            // searched.
            string eml = Encoding.UTF8.GetString(message.ToEml());

            Assert.Contains("Subject: Your appointment", eml);
            Assert.Contains("To: patient@example.org", eml);
            Assert.Contains("Tuesday at 10", eml);
        }
    }
}
