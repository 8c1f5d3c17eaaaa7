/*
 * Tests Sender against an SMTP server on port 2525 that runs in the same process and is started
 * once by the static constructor. The test class is also the server's message store, so every
 * accepted message is parsed with MimeKit into Received, and every login is recorded in Logins.
 * Each test clears Received, sends, and then inspects what the server stored.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

namespace JSON.Email.Tests
{
    public class SenderTests : MessageStore
    {
        static readonly List<MimeMessage> Received = new List<MimeMessage>();
        static readonly List<string> Logins = new List<string>();

        static SenderTests()
        {
            // AllowUnsecureAuthentication lets the server accept a login over a plain connection,
            // which the non-SSL tests rely on.
            ISmtpServerOptions options = new SmtpServerOptionsBuilder().Endpoint(e => e.Port(2525).AllowUnsecureAuthentication()).Build();
            SmtpServer.ComponentModel.ServiceProvider services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(new SenderTests());
            // Accepts any credentials but records them as "user:password", so a test can check
            // exactly what Sender logged in with.
            services.Add(new DelegatingUserAuthenticator((user, password) => { Logins.Add(user + ":" + password); return true; }));
            // StartAsync is not awaited, so the server keeps listening in the background for the
            // whole test run.
            _ = new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);
        }

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            // The raw message bytes are copied into an array and parsed, so the tests can assert
            // on headers and bodies.
            Received.Add(MimeMessage.Load(new MemoryStream(buffer.ToArray())));
            return Task.FromResult(SmtpResponse.Ok);
        }

        static Sender Make(bool isSSL)
        {
            return new Sender("127.0.0.1", "Ann Åberg", "ann@example.org", "secret", isSSL, 2525);
        }

        [Fact]
        public void SendsHtmlToAddressAfterLogin()
        {
            Received.Clear();
            Make(false).Send("bob@example.org", "Grüße", "<b>Hi</b>");
            MimeMessage m = Received.Single();
            Assert.Equal("ann@example.org:secret", Logins.Last());
            Assert.Equal("\"Ann Åberg\" <ann@example.org>", m.From.ToString());
            Assert.Equal("bob@example.org", m.To.Mailboxes.Single().Address);
            Assert.Equal("Grüße", m.Subject);
            Assert.Equal("<b>Hi</b>", m.HtmlBody.Trim());
        }

        [Fact]
        public void SendsPlainTextToNamedRecipient()
        {
            Received.Clear();
            Make(false).Send("bob@example.org", "Bob Björk", "Report", "Line one", false);
            MimeMessage m = Received.Single();
            Assert.Equal("Bob Björk", m.To.Mailboxes.Single().Name);
            Assert.Equal("Line one", m.TextBody.Trim());
            Assert.Null(m.HtmlBody);
        }

        [Fact]
        public void RefusesBadRecipientAndServerWithoutTls()
        {
            Received.Clear();
            Assert.Throws<ArgumentException>(() => Make(false).Send("", "Hi", "Body"));
            // The server has no certificate configured, so a send that requires TLS is expected to
            // throw SmtpException and store nothing.
            Assert.Throws<SmtpException>(() => Make(true).Send("bob@example.org", "Hi", "Body"));
            Assert.Empty(Received);
        }
    }
}
