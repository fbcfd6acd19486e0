/*
 * Carries SMTP notification settings: server, port, sender, recipients, an SSL flag, and a domain,
 * user name and password that sit alongside the Authentication value. The port is kept as a string
 * and the recipients as one string, so any parsing or splitting falls to whoever sends the mail.
 * Nothing here validates, encrypts or defaults the values: strings start null and UseSSL starts
 * false.
 */
using AdminStudio.Logger;
using AdminStudio.Utilities.Provider;
using Newtonsoft.Json;

namespace AdminStudio.Utilities.Model
{
    public class AdminStudioNotificationSettings
    {
        private string smtpServer;
        private ServerAuthenticationType authentication;
        private string domain;
        private string username;
        private string password;
        private string fromEmail;
        private string toEmails;
        private string smtpServerPort;
        private bool useSSL;

        public string SmtpServer { get => smtpServer; set => smtpServer = value; }
        public ServerAuthenticationType Authentication { get => authentication; set => authentication = value; }
        public string Domain { get => domain; set => domain = value; }
        public string Username { get => username; set => username = value; }
        public string Password { get => password; set => password = value; }
        public string FromEmail { get => fromEmail; set => fromEmail = value; }
        public string ToEmails { get => toEmails; set => toEmails = value; }
        public string SmtpServerPort { get => smtpServerPort; set => smtpServerPort = value; }
        public bool UseSSL { get => useSSL; set => useSSL = value; }
    }
}
