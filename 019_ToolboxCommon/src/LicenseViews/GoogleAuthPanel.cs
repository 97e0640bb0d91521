/*
 * Runs a browser-based Google sign-in and reports the outcome on the UI thread. Loading the panel
 * opens a loopback listener on a free port and starts the browser at the consent page, with that
 * port as the redirect address. The one accepted connection is read on a thread-pool callback. The
 * callback answers the browser, fills the shared _status, stops the listener and raises
 * OnCompleted through the Dispatcher. Unloading the panel stops the listener, which ends a pending
 * accept quietly. _redirectUrl is set in start and sent again by requestTokens, so both requests
 * carry the same redirect address.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon.License;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Google sign-in: the consent page opens in the default browser, which is redirected back to a
    /// loopback port. OnCompleted gets the state of that redirect and a task that trades the code for
    /// the access and refresh tokens (null when it fails).
    /// </summary>
    public class GoogleAuthPanel : UserControl
    {
        /// <summary>
        /// appId goes into both the consent query and the token form; appSecret goes only into the
        /// token form.
        /// </summary>
        static readonly string appId = "YOUR_GOOGLE_CLIENT_ID";
        static readonly string appSecret = "YOUR_GOOGLE_CLIENT_SECRET";
        static readonly string authUrl = "https://accounts.google.com/o/oauth2/v2/auth";
        static readonly string tokenUrl = "https://www.googleapis.com/oauth2/v4/token";
        /// <summary>
        /// {0} is filled with the license's web domain; the browser tab is sent here once the
        /// redirect has been received.
        /// </summary>
        static readonly string finalPageUrl = "https://my.{0}/action/account/openProduct";

        /// <summary>
        /// Filled by redirectReceived: isOk is true only when the redirect carried a non-empty
        /// code, and StatusDescription holds the redirect's error value or an exception message.
        /// </summary>
        public class StatusInfo
        {
            public bool isOk;
            public string StatusDescription;
        }

        /// <summary>
        /// Raised once per accepted redirect, on the UI dispatcher; the status is passed as a
        /// getter over the same _status instance.
        /// </summary>
        public event Action<Task<string[]>, Func<StatusInfo>> OnCompleted;
        /// <summary>
        /// Raised only when start fails; a failed redirect or token request goes through
        /// OnCompleted instead.
        /// </summary>
        public event Action<string> OnErrorOccured;

        private TcpListener _listener;
        private string _redirectUrl;
        private readonly StatusInfo _status = new StatusInfo();

        public GoogleAuthPanel()
        {
            // The panel shows only a throbber, because the user works in the browser while it
            // waits.
            Content = new Throbber { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            Loaded += (s, e) => start();
            Unloaded += (s, e) => stop();
        }

        private void start()
        {
            try
            {
                _listener = new TcpListener(IPAddress.Loopback, 0);
                _listener.Start();
                _redirectUrl = string.Format("http://localhost:{0}", ((IPEndPoint)_listener.LocalEndpoint).Port);
                // Only one connection is accepted, because redirectReceived does not call
                // BeginAcceptTcpClient again.
                _listener.BeginAcceptTcpClient(redirectReceived, _listener);

                // An empty collection from ParseQueryString URL-encodes its pairs in ToString, so
                // the redirect address is escaped inside the consent URL.
                NameValueCollection query = HttpUtility.ParseQueryString("");
                query["client_id"] = appId;
                query["redirect_uri"] = _redirectUrl;
                query["response_type"] = "code";
                query["scope"] = "openid profile email";
                Process.Start(new UriBuilder(authUrl) { Query = query.ToString() }.ToString());
            }
            catch (Exception ex)
            {
                Logging.PTLog("Google sign-in can't start: {0}", ex);
                // The listener is stopped before the error is reported, so no port stays open
                // after a failed start.
                stop();
                OnErrorOccured?.Invoke(ex.Message);
            }
        }

        private void stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        /// <summary>
        /// The redirect's request line is "GET /?code=...&amp;scope=... HTTP/1.1", or carries error=...
        /// when the user refused; the browser is sent on to the account page.
        /// </summary>
        private void redirectReceived(IAsyncResult ar)
        {
            // code stays null on any failure, so requestTokens returns null without a network
            // call.
            string code = null;
            try
            {
                using (TcpClient client = ((TcpListener)ar.AsyncState).EndAcceptTcpClient(ar))
                using (NetworkStream stream = client.GetStream())
                {
                    var buffer = new byte[8192];
                    // Only the request line of the first read is used, e.g. "GET
                    // /?code=abc&scope=email HTTP/1.1".
                    string line = Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)).Split('\n')[0];
                    // The 302 reply is written before the line is parsed, so the browser moves on
                    // to the account page even when no code arrived.
                    byte[] answer = Encoding.UTF8.GetBytes(string.Format("HTTP/1.1 302 Found\r\nLocation: {0}\r\n\r\n", string.Format(finalPageUrl, LicenseManager.License.GetWebDomain())));
                    stream.Write(answer, 0, answer.Length);

                    int start = line.IndexOf('?');
                    // For the line above, the text after '?' up to the first space is
                    // "code=abc&scope=email". A line with no '?' parses as empty, which leaves
                    // code null and isOk false.
                    NameValueCollection query = HttpUtility.ParseQueryString(start < 0 ? "" : line.Substring(start + 1).Split(' ')[0]);
                    code = query["code"];
                    _status.isOk = !string.IsNullOrEmpty(code);
                    _status.StatusDescription = query["error"];
                }
            }
            catch (ObjectDisposedException)
            {
                return; // the panel was closed and the listener stopped
            }
            catch (Exception ex)
            {
                // isOk is not set on this path, so it keeps its prior value, false unless an
                // earlier redirect set it.
                _status.StatusDescription = ex.Message;
            }
            stop();
            // The accept callback runs off the UI thread, so the event is marshalled through the
            // Dispatcher. Task.Run keeps the token request itself off the UI thread.
            Dispatcher.BeginInvoke((Action)(() => OnCompleted?.Invoke(Task.Run(() => requestTokens(code)), () => _status)));
        }

        private string[] requestTokens(string code)
        {
            if (string.IsNullOrEmpty(code))
                return null;
            try
            {
                NameValueCollection form = HttpUtility.ParseQueryString("");
                form["client_id"] = appId;
                form["client_secret"] = appSecret;
                form["redirect_uri"] = _redirectUrl;
                form["grant_type"] = "authorization_code";
                form["code"] = code;
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    var json = new JsonData(client.UploadString(tokenUrl, form.ToString()));
                    // The array order is access token first, then refresh token.
                    return new[] { json.getString("access_token"), json.getString("refresh_token") };
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Google token request failed: {0}", ex);
                // A failed exchange returns null, the same result as a missing code, so callers
                // check only for null.
                return null;
            }
        }
    }
}
