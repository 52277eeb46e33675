/*
 * Runs Common.SendEmail against a local SMTP server and looks at what it stored. SmtpServer is an
 * xUnit class fixture: one instance is built before the first test of MailTests, shared by all of
 * them and disposed after them, and its constructor returns only once the port takes connections.
 * Received searches the maildir's new folder for the message whose X-RcptTo header holds the given
 * recipient text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace HelperCommon.Tests
{
    /// <summary>
    /// Debian's aiosmtpd on a free 127.0.0.1 port, storing what it receives in a maildir.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        public readonly int Port = Servers.FreePort();
        public readonly string Maildir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly Process process;

        public SmtpServer()
        {
            process = Servers.Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + Port + " -c aiosmtpd.handlers.Mailbox " + Maildir);
            Servers.WaitForPort(Port);
        }

        // The delivered message sent to this recipient, or null when there is none.
        public string Received(string recipient)
        {
            string dir = Path.Combine(Maildir, "new");
            // Before any delivery the folder may not exist, and a folder with no matching message
            // also gives null.
            return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("X-RcptTo: " + recipient)) : null;
        }

        public void Dispose()
        {
            Servers.Stop(process);
        }
    }

    public class MailTests : IClassFixture<SmtpServer>
    {
        readonly SmtpServer smtp;

        public MailTests(SmtpServer smtp)
        {
            this.smtp = smtp;
        }

        [Fact]
        public void SendEmailSendsHtmlFromTheUserToEveryNonBlankAddress()
        {
            List<string> to = new List<string> { "dana@customer.example", "", "  ", "avi@customer.example" };

            Assert.True(Common.SendEmail(to, "שינוי פרטים", "<b>x</b>", "crm@company.example", "secret", "CRM", smtp.Port, "127.0.0.1", false));

            // The test expects both real addresses on one message, in list order and joined by a
            // comma, with the blank entries dropped.
            string message = smtp.Received("dana@customer.example, avi@customer.example");
            Assert.NotNull(message);
            Assert.Contains("From: \"CRM\" <crm@company.example>", message);
            Assert.Contains("Content-Type: text/html", message);
        }

        [Fact]
        public void SendEmailWithAnAddressSendsFromItInsteadOfTheLogin()
        {
            // This overload takes a sender address after the display name, and X-MailFrom shows
            // that the envelope sender is that address, not the login.
            Assert.True(Common.SendEmail(new List<string> { "noa@customer.example" }, "s", "<b>x</b>", "login", "secret", "CRM", "crm@company.example", smtp.Port, "127.0.0.1", null));

            string message = smtp.Received("noa@customer.example");
            Assert.NotNull(message);
            Assert.Contains("X-MailFrom: crm@company.example", message);
        }

        [Fact]
        public void SendEmailSucceedsWithOnlyBlankAddressesAndThrowsOnAMalformedOne()
        {
            Assert.True(Common.SendEmail(new List<string> { " " }, "s", "b", "crm@company.example", "secret", "CRM", smtp.Port, "127.0.0.1", false));
            // A list holding only blanks still returns true, while a malformed address throws
            // FormatException out of SendEmail instead of returning false.
            Assert.Throws<FormatException>(() => Common.SendEmail(new List<string> { "not an address" }, "s", "b", "crm@company.example", "secret", "CRM", smtp.Port, "127.0.0.1", false));
        }
    }
}
