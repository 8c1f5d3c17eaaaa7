/*
 * Sends email over SMTP from one fixed sender account. The constructor stores the server settings
 * and the account's address, display name and password. Each Send call builds a new SmtpClient and
 * MailMessage from those values, logs in with the account, sends, and disposes both objects.
 */
using System.Text;
using System.Net.Mail;
using System.Net;

namespace JSON.Email
{
    public class Sender
    {
        public string Host { get; private set; }
        public int Port { get; private set; }
        public string Email { get; private set; }
        public string DisplayName { get; private set; }
        public string Password { get; private set; }
        public bool IsSSL { get; private set; }

        /// <summary>
        /// Values are stored unchecked, so a bad host, port or password only shows up as an
        /// exception when Send runs.
        /// </summary>
        public Sender(string host, string displayName, string email, string password, bool isSSL, int port)
        {
            Host = host;
            DisplayName = displayName;
            Email = email;
            Password = password;
            IsSSL = isSSL;
            Port = port;
        }

        public void Send(string toEmail, string subject, string body, bool isBodyHtml = true)
        {
            // The three-argument overload passes toEmail for both parameters, so the recipient's
            // display name is the address itself.
            Send(toEmail, toEmail, subject, body, isBodyHtml);
        }

        public void Send(string toEmail, string toDisplayName, string subject, string body, bool isBodyHtml = true)
        {
            using (SmtpClient client = new SmtpClient())
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(Email, DisplayName);
                // MailAddress parses toEmail and throws on a malformed or empty address before
                // anything is sent.
                message.To.Add(new MailAddress(toEmail, toDisplayName));
                message.Subject = subject;
                message.IsBodyHtml = isBodyHtml;
                message.Body = body;
                // UTF-8 on the subject and body keeps non-ASCII text readable.
                message.SubjectEncoding = Encoding.UTF8;
                message.BodyEncoding = Encoding.UTF8;
                message.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
                // This must come before Credentials is assigned, because setting
                // UseDefaultCredentials replaces the Credentials value.
                client.UseDefaultCredentials = false;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                // The sender address doubles as the SMTP login user name.
                client.Credentials = new NetworkCredential(Email, Password);
                client.Host = Host;
                client.Port = Port;
                client.EnableSsl = IsSSL;
                // This blocks until the server responds, and send failures propagate to the
                // caller.
                client.Send(message);
            }
        }
    }
}
