/*
 * Runs Facebook sign-in inside an embedded browser and turns the returned token into a license
 * account sign-in. browser_Load navigates to the OAuth dialog URL built by loadFacebookWebPage.
 * When a navigation reaches the login redirect URL, fbBrowser_Navigating passes it to
 * handleSuccessfulRedirect, which reads the token and granted scopes from the URL fragment and
 * fetches the user's id and email from the Graph user-info endpoint. A valid token goes through
 * the application dispatcher to handleFacebookTokenReceived, which checks whether the account
 * exists, authenticates or fetches a consent URL, and may show a GDPR page whose callbacks finish
 * the flow. Results leave through OnCompleted with a Result, and through OnErrorOccured with a
 * Facebook error code or -1 and a description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Web;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using System.Web.Script.Serialization;
using ToolboxCommon.License;
using System.Net.Security;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Interaction logic for FacebookAuthPanel.xaml
    /// </summary>
    public partial class FacebookAuthPanel : UserControl
    {
        /// <summary>
        /// Token, scopes and errors come back as parameters on this URL, so navigations to it are
        /// the ones fbBrowser_Navigating inspects.
        /// </summary>
        static string facebookLoginRedirectUrl = "https://www.facebook.com/connect/login_success.html";
        static string facebookAppId = "YOUR_FACEBOOK_APP_ID"; 
        static string facebookUserInfoUrl = "https://graph.facebook.com/v2.9/me";
        static string facebookSignoutUrl = "https://graph.facebook.com/v2.9/{0}/permissions";
        static string facebookAuthUrl = "https://www.facebook.com/v2.9/dialog/oauth";

        /// <summary>
        /// Raised by SetCompleted; when a GDPR page is shown it is raised only from
        /// gdprPageUserAction, after a new user accepts.
        /// </summary>
        public event Action<Result> OnCompleted;
        public delegate void ErrorEventHandler(int fbErrorCode, string errDescription);
        /// <summary>
        /// The code is Facebook's error_code, or -1 for errors raised locally, such as missing
        /// scopes or an unreachable page.
        /// </summary>
        public event ErrorEventHandler OnErrorOccured;

        public FacebookAuthPanel()
        {
            InitializeComponent();

            fbBrowser.Navigating += new NavigatingCancelEventHandler(fbBrowser_Navigating);
            fbBrowser.Navigated += new NavigatedEventHandler(fbBrowser_Navigated);
        }

        /// <summary>
        /// Any completed navigation swaps the loading background and throbber for the browser.
        /// </summary>
        void fbBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            background.Visibility = throbber.Visibility = Visibility.Collapsed;
            fbBrowser.Visibility = Visibility.Visible;
        }

        void fbBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // A host of ieframe.dll is the browser's own error page, so the navigation is
            // cancelled and reported with -1 instead of being displayed.
            if (e.Uri.Host == "ieframe.dll")
            {
                e.Cancel = true;
                OnErrorOccured(-1, Properties.Strings.license_ieCantAcccessUri);
                return;
            }

            string targetUrl = e.Uri.ToString();
            NameValueCollection queryParams = HttpUtility.ParseQueryString(targetUrl);

            // Only the redirect URL carries results; every other navigation, such as the login
            // form, proceeds normally.
            if (targetUrl.StartsWith(facebookLoginRedirectUrl))
            {
                string email;
                var access_token  = handleSuccessfulRedirect(targetUrl, out email);
                // Token handling is queued on the dispatcher so it runs after this Navigating
                // handler returns. It is skipped when handleSuccessfulRedirect returned null after
                // an error, a missing scope or a failed user lookup.
                if (access_token != null)
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate 
                        {
                            this.handleFacebookTokenReceived(access_token, email);
                        });
            }
        }

        /// <summary>
        /// Load login page from facebook and parse result, which contain "expires_in" and "access_token" params.
        /// </summary>
        private void browser_Load(object sender, RoutedEventArgs e)
        {

            string requestUrl = loadFacebookWebPage();
            fbBrowser.Navigate(requestUrl);

        }

        private string loadFacebookWebPage()
        {
            NameValueCollection queryParams = HttpUtility.ParseQueryString(facebookAuthUrl);

            // set up query params
            queryParams["client_id"] = facebookAppId;
            queryParams["redirect_uri"] = facebookLoginRedirectUrl;
            // Asks for the token and the list of granted scopes to come back in the redirect;
            // scope requests email, which handleSuccessfulRedirect later requires.
            queryParams["response_type"] = "token, granted_scopes";
            queryParams["scope"] = "email";
            queryParams["auth_type"] = "rerequest";
            queryParams["display"] = "popup";

            UriBuilder uri = new UriBuilder(facebookAuthUrl);
            uri.Query = queryParams.ToString();

            return uri.ToString();
        }

        private void handleFacebookTokenReceived(string token, string email)
        {
            // The auth window is closed and the sign-in throbber shown first, since the account
            // calls below run on this UI thread.
            LicenseViewManager.Instance.closeAuthorizeWindow(true);
            var signInPanel = LicenseViewManager.getCurrent<SignInPanel>();
            signInPanel.showThrobber(true);

            bool exists;
            // If IsExists fails, its Result goes straight to OnCompleted. An existing user is
            // authenticated with the token and needs a consent URL only if that call reports
            // userCreated. A new user is not authenticated yet and gets a consent URL first.
            Result result = LicenseManager.Account.IsExists(email, out exists);
            if (result.IsSuccess())
            {
                string url = null;
                string consentId = null;
                bool userCreated = true;
                if (exists)
                {
                    result = LicenseManager.Account.AuthWithFacebookToken(token, null, out userCreated);
                    if (result.IsSuccess() && userCreated)
                    {
                        result = LicenseManager.Account.GetConsentUrl(true, out url, out consentId);
                    }
                }
                else
                {
                    result = LicenseManager.Account.GetConsentUrl(false, out url, out consentId);
                }

                // A null url means no consent step, for example an existing user whose auth
                // returned userCreated false, so that successful Result is completed at once
                // below.
                if (result.IsSuccess() && url != null)
                {
                    var page = GDPRPage.show(url);
                    // The lambda captures consentId, token and exists so the later user action can
                    // finish the matching branch.
                    page.UserAction += (GDPRPage.States state) => gdprPageUserAction(state, consentId, token, exists);
                    page.RequestFailed += (GDPRPage.FailReason reason) =>
                    {
                        // For an existing user a failed GDPR page still returns to the previous
                        // panel and arms activateOnSwitch; only new users see an error text.
                        if (exists)
                        {
                            LicenseViewManager.licenseSwitchBack();
                            var activatePanel = LicenseViewManager.getCurrent<ActivatePanel>();
                            activatePanel.activateOnSwitch = true;
                        }
                        else
                        {
                            var panel = LicenseViewManager.getCurrent<SignInPanel>();
                            panel.showThrobber(false);
                            switch (reason)
                            {
                                case GDPRPage.FailReason.CanNotShow:
                                    {
                                        panel.setErrorText(Properties.LicenseStrings.GDPR_SHOW_FAILED);
                                        break;
                                    }
                                case GDPRPage.FailReason.CanNotAccept:
                                    {
                                        panel.setErrorText(Properties.LicenseStrings.GDPR_ACCEPT_FALIED);
                                        break;
                                    }
                            }
                        }
                    };

                    // Completion is left to the GDPR page callbacks, so OnCompleted is not raised
                    // on this path.
                    return;
                }
            }

            SetCompleted(result);
        }

        /// <summary>
        /// Existing users go back to the activation panel whatever state was chosen. A new user who
        /// accepted is authenticated now with consentId and that Result completes the flow. Any
        /// other state only hides the throbber and raises nothing.
        /// </summary>
        void gdprPageUserAction(GDPRPage.States state, string consentId, string token, bool exists)
        {
            bool userCreated = false;
            if (exists)
            {
                LicenseViewManager.licenseSwitchBack();
                var panel = LicenseViewManager.getCurrent<ActivatePanel>();
                panel.activateOnSwitch = true;
            }
            else if (state == GDPRPage.States.Accepted)
            {
                SetCompleted(LicenseManager.Account.AuthWithFacebookToken(token, consentId, out userCreated));
            }
            else
            {
                var panel = LicenseViewManager.getCurrent<SignInPanel>();
                panel.showThrobber(false);
            }
        }

        private string handleSuccessfulRedirect(string address, out string email)
        {
            string accessToken = null, granted_scopes;
            string userId;
            email = null;

            // The parameters arrive in the URL fragment; replacing every '#' with '?' turns them
            // into the Uri's query. Example: a redirect ending in
            // #access_token=abc&granted_scopes=public_profile,email yields access_token abc and
            // granted_scopes public_profile,email.
            Uri uri = new Uri(address.Replace('#', '?'));
            NameValueCollection queryParams = HttpUtility.ParseQueryString(uri.Query);

            // The permissions for which the user has granted your app.
            accessToken = queryParams["access_token"];
            granted_scopes = queryParams["granted_scopes"];

            // If an error response is received, read the parameters from the fragment
            string error_message = queryParams["error_description"];

            // get error code if it exists, because parameter contains error code is optional
            int error_code = -1;
            // error_code stays -1 when the key is absent or not an integer, and -1 later means
            // there is no Facebook error to report.
            if (queryParams.AllKeys.Contains("error_code"))
                int.TryParse(queryParams["error_code"], out error_code);

            // parse exceptions
            if (error_code >= 200 && error_code <= 299)
            {
                // For codes 200 to 299 the browser is then sent to the bare redirect URL. That
                // navigation returns here with no token, scopes or error code, so it falls through
                // to return null.
                SetError(error_code, error_message);
                handleCancel();
                return null;
            }
            else if (granted_scopes != null && (!granted_scopes.Contains("public_profile") || !granted_scopes.Contains("email")))
            {
                // Reached when granted_scopes lacks public_profile or email by substring test;
                // e.g. granted_scopes=public_profile alone is reported with code -1. A redirect
                // without granted_scopes skips this check.
                SetError(-1, StringSubsitution.ReplaceParams(Properties.Strings.license_notEnoughRights));
                handleCancel();
                return null;
            }
            else if (!String.IsNullOrEmpty(accessToken) && getUserInfoForToken(accessToken, out userId, out email))
            {
                // The token counts only if the Graph lookup also yields an id and email; a failed
                // lookup with no error_code returns null without raising anything.
                return accessToken;
            }
            else if (error_code != -1)
            {
                SetError(error_code, error_message);
            }

            return null;
        }

        private void handleCancel()
        {
            fbBrowser.Navigate(facebookLoginRedirectUrl);
        }

        private bool getUserInfoForToken(string access_token, out string userId, out string email)
        {
            userId = email = null;

            // make a request
            NameValueCollection userInfoUri = HttpUtility.ParseQueryString(facebookUserInfoUrl);

            // fields limits the Graph reply to the id and email read below.
            userInfoUri["access_token"] = access_token;
            userInfoUri["fields"] = "id, email";
            var uriBuilder = new UriBuilder(facebookUserInfoUrl);
            uriBuilder.Query = userInfoUri.ToString();

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uriBuilder.ToString());
                var response = (HttpWebResponse)request.GetResponse();

                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string json = reader.ReadToEnd();

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    var res = serializer.DeserializeObject(json) as IDictionary<string, object>;

                    // A missing key makes the dictionary indexer throw, and a reply that is not a
                    // JSON object leaves res null; both land in the general catch, which logs and
                    // returns false.
                    object emailUser = res["email"];
                    object userUser = res["id"];

                    if (emailUser != null && userUser != null)
                    {
                        email = emailUser.ToString();
                        userId = userUser.ToString();
                        return true;
                    }
                }

                return false;
            }
            catch (WebException webException)
            {
                // Network failures and HTTP error statuses surface from GetResponse as
                // WebException and become false without logging.
                return false;
            }
            catch (Exception ex)
            {
                Logging.PTLog("An unexpected exception occurred when trying to retrieve token from facebook", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Signout user from facebook. Deletes any additional permissions, but doesn't change control for accountkit user.
        /// </summary>
        /// <param name="userId">Facebook user ID</param>
        /// <param name="accessToken">Facebook Auth token associated with user ID</param>
        /// <returns>True of false</returns>
        private bool signOutUser(string userId, string accessToken)
        {
            // request to remove permissions for app
            string query = String.Format(facebookSignoutUrl, userId);
            NameValueCollection requestQueryParams = HttpUtility.ParseQueryString(query);

            requestQueryParams["access_token"] = accessToken;
            UriBuilder uri = new UriBuilder(query);
            uri.Query = requestQueryParams.ToString();

            // returns true or false, indicates that all permissions aren't removed
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri.ToString());
                // A DELETE on the user's permissions endpoint revokes the app's permissions for
                // that user.
                request.Method = "DELETE";
                var response = (HttpWebResponse)request.GetResponse();

                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string json = reader.ReadToEnd();

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    var res = serializer.DeserializeObject(json) as IDictionary<string, object>;

                    // Only a boolean success value is returned; any other shape of reply yields
                    // false.
                    if (res["success"].GetType() == typeof(bool))
                        return Convert.ToBoolean(res["success"]);
                }

                return false;
            }
            catch (Exception ex)
            {
                Logging.PTLog("An exception occurred when trying to removing permissions from facebook", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed to OnErrorOccured.
        /// </summary>
        private void SetError(int errorCode, string errDesc)
        {
            if (OnErrorOccured != null)
            {
                OnErrorOccured(errorCode, errDesc);
            }
        }

        private void SetCompleted(Result result)
        {
            if (OnCompleted != null)
            {
                OnCompleted(result);
            }
        }
    }
}
