using System;
using System.Drawing;
using System.Net;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using HtmlAgilityPack;

namespace AdminStudio.Utilities
{
    /// <summary>
    /// Exposed to COM under a fixed GUID; changing the GUID or the public signatures breaks
    /// existing COM clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("DADDAEE0-9C2E-48B5-9A2E-985037D9B6E1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WebAppHelper : IWebAppHelper
    {
        /// <summary>
        /// Verifies that the specified URL exists
        /// </summary>
        /// <param name="URL">Web URL</param>
        /// <returns>True if URL is reachable, otherwise false</returns>
        public bool CheckURLExists(ref string URL)
        {
            // Remove any '/' at end of url
            URL = URL.TrimEnd('/');

            // Check for a well-formed URL
            if (!Uri.IsWellFormedUriString(URL, UriKind.RelativeOrAbsolute))
            {
                return false;
            }
            if (string.IsNullOrEmpty(URL))
                return false;

            // Check for blanks
            if (URL.Equals("about:blank"))
            {
                return false;
            }

            if (!URL.StartsWith("http://") && !URL.StartsWith("https://"))
            {
                URL = "http://" + URL;
            }

            HttpWebResponse webResponse = null;

            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL);
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch
            {
                // Any failure, including a non-success status that GetResponse throws on, is
                // reported as not reachable.
                return false;
            }
            finally
            {
                // Close it if it opened
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the img from website
        /// </summary>
        /// <param name="imageStream">Steam built from web response</param>
        /// <param name="img">Image object to be assigned</param>
        /// <returns>true is operation is successful</returns>
        private bool GetImage(Stream imageStream, ref Image img)
        {
            // Leaves img untouched when the stream is not a readable image.
            bool retval = false;

            try
            {
                img = Image.FromStream(imageStream);
                retval = true;
            }
            catch
            {
            }
            return retval;
        }

        /// <summary>
        /// Gets the web App Icon from the URL via favicon.ico
        /// </summary>
        /// <param name="URL">The web site URL</param>
        /// <param name="iconPath">The local path where the icon is stored on return from this function</param>
        /// <returns>Status result</returns>
        public bool GetWebAppIcon(string URL, ref string iconPath)
        {
            Image img = null;
            Stream imageStream = null;
            Icon ico = null;
            Bitmap bmp = null;
            FileStream fs = null;
            bool retval = false;

            // Before we go looking for the web app icon let's make sure
            // the url exists
            if (!CheckURLExists(ref URL))
            {
                return false;
            }

            HttpWebResponse faviconResponse = null, iconLinkResponse = null;
            try
            {
                // Check if the URL exists and then attempt to get a "favicon.ico" from the site root
                HttpWebRequest faviconRequest = (HttpWebRequest)WebRequest.Create(
                    URL + "/favicon.ico");
                try
                {
                    faviconResponse = (HttpWebResponse)faviconRequest.GetResponse();
                }
                catch (WebException)
                {
                    // No favicon at the root; the page's icon links are tried below.
                }

                // If valid, get the image stream
                if (faviconResponse == null || faviconResponse.ContentLength != 0)
                {
                    if (faviconResponse != null)
                        imageStream = faviconResponse.GetResponseStream();
                    if (imageStream == null || !GetImage(imageStream, ref img))
                    {
                        // Load the web page
                        HtmlWeb html = new HtmlWeb();
                        var htmlDoc = html.Load(URL);
                        var iconLinks = htmlDoc.DocumentNode.SelectNodes("//link[@rel=\"shortcut icon\" or @rel=\"icon\"]");

                        if (iconLinks != null)
                        {
                            foreach (var link in iconLinks)
                            {
                                // A link without href yields "default", which is then requested
                                // relative to the site.
                                var href = link.GetAttributeValue("href", "default");
                                HttpWebRequest httpWebRequest = null;
                                if (href.StartsWith("http"))
                                {
                                    httpWebRequest = (HttpWebRequest)WebRequest.Create(href);
                                }
                                else
                                {
                                    httpWebRequest = (HttpWebRequest)WebRequest.Create(
                                        URL.TrimEnd('/') + "/" + href.TrimStart('/'));
                                }
                                // Each attempt overwrites iconLinkResponse and imageStream, so only
                                // the last response and stream are closed in finally.
                                iconLinkResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                                imageStream = iconLinkResponse.GetResponseStream();
                                if (GetImage(imageStream, ref img))
                                    break;
                            }
                        }
                    }
                }

               iconPath = Path.Combine(RegistryHelper.GetTempLocation(false), Guid.NewGuid().ToString());
                // CreateNew fails if the file exists; a new GUID name makes a clash unlikely.
                fs = new FileStream(iconPath, FileMode.CreateNew);
                bmp = new Bitmap(img);
                // The icon is made from the handle returned by GetHicon.
                ico = Icon.FromHandle(bmp.GetHicon());
                ico.Save(fs);
                retval = true;
            }
            catch
            {
                // On any failure iconPath may already hold the path of an empty or partial file.
                retval = false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                // Close it if it opened
                if (img != null)
                {
                    img.Dispose();
                }

                if (ico != null)
                {
                    ico.Dispose();
                }
                if (imageStream != null)
                {
                    imageStream.Close();
                }
                if (bmp != null)
                {
                    bmp.Dispose();
                }
                if (faviconResponse != null)
                {
                    faviconResponse.Close();
                }
                if (iconLinkResponse != null)
                {
                    iconLinkResponse.Close();
                }
            }

            return retval;
        }

        public static bool IsWebUrl(string url)
        {
            Uri uri = null;

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
            {
                return false;
            }
            if (url.Equals("about:blank"))
            {
                return false;
            }

            // Absolute http or https only; a relative or scheme-less URL returns false, unlike
            // CheckURLExists which adds http.
            Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri);

            return (uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps));
        }

        /// <summary>
        /// Authenticates the URL with username/password provided
        /// </summary>
        /// <param name="URL">HTTP web URL</param>
        /// <param name="UserName">Username to be used for authentication and if null then try to use 
        /// value from the current user profile settings</param>
        /// <param name="Password">Password to be used to authenticate</param>
        /// <param name="error">error message if any</param>
        /// <returns>true if success</returns>
        public bool AuthenticateURL(string URL, string UserName, string Password, ref string error)
        {
            if (string.IsNullOrEmpty(URL))
            {
                error = "Invalid parameter: URL";
                return false;
            }

            // Remove any '/' at end of url
            URL = URL.TrimEnd('/');

            // Check for a well-formed URL
            if (!Uri.IsWellFormedUriString(URL, UriKind.RelativeOrAbsolute))
            {
                error = "URL is mal-formed.";
                return false;
            }

            // Check for blanks
            if (URL.Equals("about:blank"))
            {
                error = "Not a valid web location";
                return false;
            }

            if (!URL.StartsWith("http://") && !URL.StartsWith("https://"))
            {
                URL = "http://" + URL;
            }

            ///////////////////////////////////////////////////////////
            //
            // User credentials to be used for authentication
            //
            ///////////////////////////////////////////////////////////
            string domain = string.Empty;
            string user = string.Empty;
            string password = string.Empty;
            if (!UserName.IsNullOrEmpty())
            {
                // A backslash past the first character splits into domain and user; only the first
                // two parts are used, so "a\b\c" gives user "b".
                if (UserName.IndexOf('\\') > 0)
                {
                    string[] vals = UserName.Split('\\');
                    domain = vals[0];
                    user = vals[1];
                }
                else
                {
                    user = UserName;
                    // With no domain given, the current process domain is used.
                    domain = Environment.UserDomainName;
                }
                // Password is read only when a user name is given; otherwise all three stay empty
                // and default credentials are used.
                password = Password.IsNull() ? string.Empty : Password;
            }
            return CheckAccess(URL, user, password, domain, ref error);
        }

        /// <summary>
        /// Runs through each of the available authentication methods to check access to URL
        /// </summary>
        /// <param name="URL">web URL</param>
        /// <param name="UserName">Username if any</param>
        /// <param name="Password">Password if any</param>
        /// <param name="Domain">User domain if any</param>
        /// <param name="error">error if any</param>
        /// <returns></returns>
        public bool CheckAccess(string URL, string UserName, string Password, string Domain, ref string error)
        {
            HttpWebResponse webResponse = null;
            try
            {
                // Create Web request
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL);

                // Set default credentials if UserName not provided
                if (string.IsNullOrEmpty(UserName))
                {
                    webRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                    webRequest.UseDefaultCredentials = true;
                }
                else
                {
                    webRequest.UseDefaultCredentials = false;
                    CredentialCache credentialCache = new CredentialCache();
                    // The same user is offered for Basic, Digest and NTLM; only Digest and NTLM
                    // carry the domain.
                    credentialCache.Add(new Uri(URL), "Basic", new NetworkCredential(UserName, Password));
                    credentialCache.Add(new Uri(URL), "Digest", new NetworkCredential(UserName, Password, Domain));
                    credentialCache.Add(new Uri(URL), "NTLM", new NetworkCredential(UserName, Password, Domain));
                    webRequest.Credentials = credentialCache;
                    webRequest.ImpersonationLevel = TokenImpersonationLevel.Delegation;
                    webRequest.PreAuthenticate = true;
                    if (webRequest.SupportsCookieContainer)
                    {
                        webRequest.CookieContainer = new CookieContainer();
                    }
                }

                webResponse = (HttpWebResponse)webRequest.GetResponse();
                webResponse.Close();
                // StatusDescription is read after Close; the status line was already received, so
                // it is still available.
                error = webResponse.StatusDescription;
                return (webResponse.StatusCode == HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Retry with the default credentials if this fails
                if (!string.IsNullOrEmpty(UserName))
                    return CheckAccess(URL, null, null, null, ref error);

                error = ex.Message;
                return false;
            }
            finally
            {
                // Close it if it was opened
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
        }

        /// <summary>
        /// Gets the application title for the specified URL
        /// </summary>
        /// <param name="url">url of site</param>
        /// <returns>title of the page</returns>
        public static string GetApplicationTitle(string url)
        {
            HtmlDocument doc = null;
            HtmlWeb html = new HtmlWeb();
            try
            {
                doc = html.Load(url);
            }
            catch
            {
                // Do nothing, this will be caught below
            }            
            // A load failure and a missing page both end here as an empty title.
            if(doc == null)
                    return string.Empty;

            var titleNode = doc.DocumentNode.SelectSingleNode("//title");
            // InnerText is returned as is, so HTML entities and surrounding whitespace are not
            // changed.
            return titleNode == null ? string.Empty : titleNode.InnerText;
        }

        /// <summary>
        /// Helper method for loading web page.
        /// </summary>
        public static HtmlDocument GetHTMLDocument(string url)
        {
            // This instance is replaced by the result of Load, so OptionFixNestedTags set here
            // does not reach the returned document.
            HtmlDocument doc = new HtmlDocument() { OptionFixNestedTags = true };

            HtmlWeb web = new HtmlWeb();

            web.PreRequest += (HttpWebRequest request) =>
            {
                // Gives every request a new cookie container so cookies set during redirects are
                // kept for that load.
                request.CookieContainer = new CookieContainer();
                return true;
            };

            try
            {
                doc = web.Load(url);
            }
            catch
            {
                // The original exception is dropped; callers get only the URL in the message.
                throw new ArgumentException(string.Format("Failed to load URL : {0}", url));
            }


            return doc;
        }
    }
}
