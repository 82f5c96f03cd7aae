#region

using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Windows.Forms;

#endregion

namespace Core
{
    /// <summary>
    /// WebClient whose requests carry a per-instance timeout; each fetch POSTs the stored
    /// credentials to Server and returns the body as text.
    /// </summary>
    public class WebWorker : WebClient
    {
        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        /// <value>The server.</value>
        public string Server { get; set; }
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password { get; set; }

        public int RequestTimeOut { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebWorker"/> class.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        public WebWorker(string server, string username, string password)
        {
            Server = server;
            Username = username;
            Password = password;
            // WebRequest.Timeout is in milliseconds, so the default is three seconds.
            RequestTimeOut = 3000;
        }

        public WebWorker(string server, string username, string password, int timeout)
        {
            Server = server;
            Username = username;
            Password = password;
            RequestTimeOut = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest req = base.GetWebRequest(address);
            if (req != null)
            {
                // WebClient has no timeout setting of its own, so it is applied here to every
                // request the client creates, including the one behind UploadValues.
                req.Timeout = this.RequestTimeOut;
            }

            return req;
        }

        /// <summary>
        /// Fetches the remote data.
        /// </summary>
        /// <returns></returns>
        public string FetchRemoteData()
        {
            var result = string.Empty;
            try
            {
                var reqparm = new NameValueCollection();
                reqparm["username"] = Username;
                reqparm["password"] = Password;
                // Credentials travel as form fields in the POST body, not as HTTP authentication.
                byte[] response = UploadValues(Server, "POST", reqparm);

                return Encoding.UTF8.GetString(response);
            }
            catch (WebException webex)
            {
                // Errors are shown to the user and swallowed, so callers receive an empty string,
                // never an exception.
                MessageBox.Show("Er is een fout opgetreden!\r\n\r\n" + Server + "\r\n\r\n" + webex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Er is een fout opgetreden!\r\n " + Server + "\r\n\r\n" + ex.Message + "\r\n\r\n" + ex.StackTrace);
            }
            return result;
        }
    }
}
