/*
 * Prepares licensing for tests. With a valid license handle, it returns true at once if an account
 * is already signed in. Otherwise it signs in with the stored email and password, then activates
 * the stored license key.
 */
using ToolboxCommon.License;

namespace ToolboxCommon
{
    /// <summary>
    /// Set the three static fields before calling TestInitialize, which reads them on each call.
    /// </summary>
    public static class TestSetupWrapper
    {
        public static string licenseKey;
        public static string email;
        public static string password;
        public static bool TestInitialize()
        {
            var hasHandle = ToolboxCommon.License.LicenseManager.License.IsHandleValid;
            Logging.PTLogExt(string.Format("Handle acquired: {0}", hasHandle));
            if ( hasHandle )
            {
                if ( ToolboxCommon.License.LicenseManager.Account.IsSignedIn() )
                {
                    Logging.PTLogExt("Already signed in:");
                    return true;
                }
                bool twoFactor;
                var authResult = ToolboxCommon.License.LicenseManager.Account.AuthWithLogin(email, password, out twoFactor);
                Logging.PTLogExt("Authenticating with login creds: " + email);
                if (authResult.IsSuccess())
                {
                    var activationResult = ToolboxCommon.License.LicenseManager.License.ActivateWithKey(licenseKey, "");
                    Logging.PTLogExt("Activating with key");
                    if (activationResult.IsSuccess())
                    {
                        Logging.PTLogExt("Activation successful");
                        return true;
                    }
                }
            }
            // Reached on an invalid handle, a failed sign-in or a failed activation; each of these
            // returns false.
            Logging.PTLogExt("Test Initialization has failed");
            return false;
        }
    }
}
