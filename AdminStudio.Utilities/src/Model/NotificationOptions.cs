/*
 * SMTP settings for email notifications: server and port, SSL use, and either anonymous access or
 * domain, user name and password credentials, plus the sender and recipient addresses.
 */
namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Notification Options.
    /// </summary>
    public class NotificationOptions
    {
        public string SMTPServer { get; set; }
        public bool UseAnonymousAuthentication { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string FromEMailID { get; set; }
        public string ToEMailID { get; set; }
        public uint SMTPPort { get; set; }
        public bool UseSSL { get; set; }

    }
}
