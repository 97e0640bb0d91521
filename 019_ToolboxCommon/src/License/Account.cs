/*
 * Wraps a native account handle from License.dll: each public method converts its arguments, calls
 * one PbxAcc_ export through P/Invoke and turns the returned pointer or status into a Result, a
 * bool or a string. Sign-in, account creation and sign-out log through CEP,
 * LicenseManager.traceInfo or both, and then call Heartbeat.update, so the background renewal
 * timer starts or stops to match the license. Consent and referral calls share one pattern of
 * 8096-character StringBuilder buffers whose lengths travel by ref. Several methods reach the
 * global LicenseManager.License rather than a license passed in, and some read or clear referral
 * settings in LicenseManager.Prefs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;

namespace ToolboxCommon.License
{
    /// <summary>
    /// The native handle lives in the inherited _handle field; it is obtained once in the
    /// constructor and released through BaseEntity's Dispose or finalizer.
    /// </summary>
    public class Account : BaseEntity
    {
        #region DLL Wrapper

        /// <summary>
        /// Most exports return an IntPtr that is wrapped in a Result, while the info getters return
        /// an int status; flags come back through ref uint, where nonzero means true.
        /// </summary>
        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_AuthWithLogin(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string login, [MarshalAs(UnmanagedType.LPStr)] string passwprd, ref uint outIsConsentRequired);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_AuthWithFacebookToken(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string token, [MarshalAs(UnmanagedType.LPStr)] string consentId, ref uint outIsConsentRequired);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_AuthWithGoogleToken(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string token, [MarshalAs(UnmanagedType.LPStr)] string consentId, ref uint outIsConsentRequired);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_AuthWithAppleToken(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string code, [MarshalAs(UnmanagedType.LPStr)] string email, [MarshalAs(UnmanagedType.LPStr)] string fullname, [MarshalAs(UnmanagedType.LPStr)] string consentId, ref uint outIsConsentRequired);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_AuthWithToken(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string token, ref uint outIsConsentRequired);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_Signout(IntPtr hAccount, IntPtr hLicense);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_CreateAccount(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string email, [MarshalAs(UnmanagedType.LPStr)] string password, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string locale, [MarshalAs(UnmanagedType.LPStr)] string consentId);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxAccInfo_IsSignedIn(IntPtr hAccount, ref uint isSignedIn);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxAccInfo_GetEmail(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outEmail, ref uint bufLength);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_GetSuggestFeatureUrl(IntPtr hAccount);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_CheckIfAccountExists(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string email, ref uint outExists);

        /// <summary>
        /// dryRun is a uint flag; both StringBuilder buffers are paired with lengths passed by ref,
        /// which GetConsentUrl resets to the full capacity before each call because the call may
        /// change them.
        /// </summary>
        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_GetCloudConsent(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string locale, uint dryRun, ref uint outIsConsentRequired, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outConsentId, ref uint consentIdLength, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outConsentUrl, ref uint consentUrlLength);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_RefreshReferralProgramStatus(IntPtr hAccount, IntPtr hLicense, [MarshalAs(UnmanagedType.LPStr)] StringBuilder packId, ref bool outIsAvailable);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_GetUrlForReferralDownload(IntPtr hAccount, IntPtr hLicense, [MarshalAs(UnmanagedType.LPStr)] StringBuilder packId, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outUrl, ref uint pnUrlBufLengths);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_SetupInviteeReferralId(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] StringBuilder referralId, bool dryRun);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxAcc_GetAccountUrl(IntPtr hAccount, [MarshalAs(UnmanagedType.LPStr)] string path);

        #endregion
        /// <summary>
        /// Asks the native library for an account handle for product id 1, written into _handle; a
        /// failing status throws PbxException, so no Account is returned after a failed create.
        /// </summary>
        internal Account()
        {
            int status = Pbx_CreateAccount(1, ref _handle);
            if (Result.IsFailed(status))
                throw new PbxException("Create account error: {0}", status);
        }

        /// <summary>
        /// Logs the sign-in telemetry event, with the method label supplied by whichever Auth
        /// method succeeded.
        /// </summary>
        private void sendSignInCEP(string authType)
        {
            CEP.log("ExistingUserAccountSignedIn", new CEPDictionary { { "Method", authType } });
        }

        /// <summary>
        /// Login and password are converted with PbxUtils.StringToUtf8Str before marshalling.
        /// consentRequired is copied from the native flag even when the result is a failure, and
        /// stays false if the flag is left at 0.
        /// </summary>
        public Result AuthWithLogin(string login, string password, out bool consentRequired)
        {
            uint consent = 0;
            Result res = new Result(PbxAcc_AuthWithLogin(_handle, PbxUtils.StringToUtf8Str(login), PbxUtils.StringToUtf8Str(password), ref consent));
            consentRequired = consent != 0;
            if (res.IsSuccess())
            {
                LicenseManager.traceInfo("signin");
                sendSignInCEP("Elratix Account");
            }
            // Runs on success and failure alike, so the heartbeat timer is started or stopped to
            // match the license validity after every attempt.
            Heartbeat.update();
            return res;
        }

        /// <summary>
        /// Same flow as AuthWithLogin; only the token is converted to UTF-8, while consentId is
        /// passed as given.
        /// </summary>
        public Result AuthWithFacebookToken(string token, string consentId, out bool consentRequired)
        {
            uint consent = 0;
            Result res = new Result(PbxAcc_AuthWithFacebookToken(_handle, PbxUtils.StringToUtf8Str(token), consentId, ref consent));
            consentRequired = consent != 0;
            if (res.IsSuccess())
            {
                LicenseManager.traceInfo("signin_f");
                sendSignInCEP("Facebook");
            }
            Heartbeat.update();
            return res;
        }
        /// <summary>
        /// Same shape as AuthWithFacebookToken, differing only in the export called and the trace
        /// and telemetry labels.
        /// </summary>
        public Result AuthWithGoogleToken(string token, string consentId, out bool consentRequired)
        {
            uint consent = 0;
            Result res = new Result(PbxAcc_AuthWithGoogleToken(_handle, PbxUtils.StringToUtf8Str(token), consentId, ref consent));
            consentRequired = consent != 0;
            if (res.IsSuccess())
            {
                LicenseManager.traceInfo("signin_g");
                sendSignInCEP("Google");
            }
            Heartbeat.update();
            return res;
        }

        /// <summary>
        /// token, email and fullname are converted to UTF-8; consentId is passed unconverted, as in
        /// the other token sign-ins.
        /// </summary>
        public Result AuthWithAppleToken(string token, string email, string fullname, string consentId, out bool consentRequired)
        {
            uint consent = 0;
            var res = new Result(PbxAcc_AuthWithAppleToken(_handle, PbxUtils.StringToUtf8Str(token), PbxUtils.StringToUtf8Str(email), PbxUtils.StringToUtf8Str(fullname), consentId, ref consent));
            consentRequired = consent != 0;
            if (res.IsSuccess())
            {
                LicenseManager.traceInfo("signin_a");
                sendSignInCEP("Apple");
            }
            Heartbeat.update();
            return res;
        }

        /// <summary>
        /// Token sign-in without a consent id; result, consent flag and heartbeat handling match
        /// the other Auth methods.
        /// </summary>
        public Result AuthWithToken(string token, out bool consentRequired)
        {
            uint consent = 0;
            Result res = new Result(PbxAcc_AuthWithToken(_handle, PbxUtils.StringToUtf8Str(token), ref consent));
            consentRequired = consent != 0;
            if (res.IsSuccess())
            {
                LicenseManager.traceInfo("signin_token");
                sendSignInCEP("ObvitorToken");
            }
            Heartbeat.update();
            return res;
        }

        /// <summary>
        /// Passes the license's handle alongside the account handle, so license must not be null.
        /// Tracing, the heartbeat update and the referral reset below run whatever the native
        /// result is.
        /// </summary>
        public Result Signout(License license)
        {
            Result res = new Result(PbxAcc_Signout(_handle, license.Handle));
            LicenseManager.traceInfo("signout");
            Heartbeat.update();

            // Referral settings are cleared through Utils.execInDispatcher, then
            // NeedUpdateReferralCheck is raised; the ?. makes this a no-op when nothing has
            // subscribed.
            Utils.execInDispatcher(() => { ResetReferralRegValues(); });
            NeedUpdateReferralCheck?.Invoke();
            return res;
        }
        /// <summary>
        /// Sets the bonus activation count to zero and turns the referral program off in
        /// LicenseManager.Prefs.
        /// </summary>
        public void ResetReferralRegValues()
        {
            LicenseManager.Prefs.BonusActivationsToShow = 0;
            LicenseManager.Prefs.ReferralProgramEnabled = false;
        }

        /// <summary>
        /// Email, password, name and locale are converted to UTF-8; consentId is not.
        /// Heartbeat.update runs before the success check, and only success logs the
        /// NewUserAccountCreated event.
        /// </summary>
        public Result CreateAccount(string email, string password, string name, string locale, string consentId)
        {
            Result res = new Result(PbxAcc_CreateAccount(_handle, PbxUtils.StringToUtf8Str(email), PbxUtils.StringToUtf8Str(password), PbxUtils.StringToUtf8Str(name), PbxUtils.StringToUtf8Str(locale), consentId));
            Heartbeat.update();
            if (res.IsSuccess())
            {
                CEP.log("NewUserAccountCreated");
            }
            return res;
        }

        /// <summary>
        /// Fills the locale from the current UI culture through getLocale.
        /// </summary>
        public Result CreateAccount(string email, string password, string name, string consentId)
        {
            return CreateAccount(email, password, name, getLocale(), consentId);
        }

        /// <summary>
        /// A license for a PD virtual machine counts as signed in without asking the native
        /// library. Otherwise a failing status throws PbxException rather than returning false.
        /// </summary>
        public bool IsSignedIn()
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
                return true;

            uint isSignedIn = 0;
            int status = PbxAccInfo_IsSignedIn(_handle, ref isSignedIn);
            if (Result.IsFailed(status))
                throw new PbxException("IsSignedIn error: {0}", status);
            return isSignedIn != 0;
        }

        /// <summary>
        /// Returns an empty string for a PD virtual machine license. Passing 0 makes execGetString
        /// first ask for the needed size, then fetch the text and decode it from UTF-8.
        /// </summary>
        public string GetEmail()
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
                return "";

            return execGetString(PbxAccInfo_GetEmail, 0);
        }

        /// <summary>
        /// Returns null unless the code is exactly PBX_ERR_SUCCESS. The result parameters are
        /// parsed as JSON and one string entry is read from them; a missing entry, a non-string
        /// value or any exception gives null, and exceptions are logged rather than thrown.
        /// </summary>
        public string GetSuggestFeatureUrl()
        {
            var res = new Result(PbxAcc_GetSuggestFeatureUrl(_handle));
            if (res.Code != ErrorCodes.PBX_ERR_SUCCESS)
            {
                return null;
            }
            try
            {
                var json = new JavaScriptSerializer().DeserializeObject(res.GetParamsAsJson());
                // If the JSON is not an object, jsonDict is null and the TryGetValue call throws,
                // which lands in the catch below.
                var jsonDict = json as IDictionary<string, object>;
                if (jsonDict.TryGetValue("", out var value))
                {
                    return value as string;
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Failed to get renew url: {0}", ex);
            }
            return null;
        }
        /// <summary>
        /// email is passed without UTF-8 conversion; exists is set from the native flag even when
        /// the call fails.
        /// </summary>
        public Result IsExists(string email, out bool exists)
        {
            uint out_exists = 0;
            Result res = new Result(PbxAcc_CheckIfAccountExists(_handle, email, ref out_exists));
            exists = (out_exists != 0);
            return res;
        }

        /// <summary>
        /// Turns the UI culture name into underscore form, e.g. "en-US" becomes "en_US", the form
        /// passed to account creation and the consent calls.
        /// </summary>
        internal static string getLocale()
        {
            return CultureInfo.CurrentUICulture.Name.Replace('-', '_');
        }

        /// <summary>
        /// Gets a cloud consent id and URL in up to two native calls. url and consentId stay null
        /// unless the last call succeeds and reports consent as required. Example with force false:
        /// if consent was already given, the dry run returns a flag of 0 and the method returns at
        /// once with both outputs null; if consent is missing, the dry run returns 1, so a real
        /// call follows and fills both outputs. With force true the dry run is skipped.
        /// </summary>
        public Result GetConsentUrl(bool force, out string url, out string consentId)
        {
            url = consentId = null;
            uint isConsentRequired = 1;
        uint buf1size = 8096;
        StringBuilder outConsentId = new StringBuilder((int)buf1size);
        uint buf2size = 8096;
        StringBuilder outConsentUrl = new StringBuilder((int)buf2size);
        string locale = getLocale();

        Result res = Result.FAILURE;

            // Firsly ask consent data without force update.
            // If force update is no and consent already was given - no need to update. If consent was not given - not an error.
            if (!force)
            {
                // The dry run (flag 1) only asks whether consent is needed; a failure or a "not
                // required" answer ends the method here with null outputs.
                res = new Result(PbxAcc_GetCloudConsent(_handle, locale, (uint)1, ref isConsentRequired, outConsentId, ref buf1size, outConsentUrl, ref buf2size));
                if (!res.IsSuccess() || isConsentRequired == 0)
                    return res;
            }

            // The dry run may have changed both lengths, so they are restored to the full buffer
            // size before the real call.
            buf1size = 8096;
            buf2size = 8096;
            res = new Result(PbxAcc_GetCloudConsent(_handle, locale, (uint)(0), ref isConsentRequired, outConsentId, ref buf1size, outConsentUrl, ref buf2size));
            if (res.IsSuccess() && isConsentRequired != 0)
            {
                url = outConsentUrl.ToString();
                // An empty URL is reported as null, which is the value Heartbeat tests before
                // showing the consent dialog; consentId is returned as read.
                if (url == string.Empty)
                    url = null;
                
                consentId = outConsentId.ToString();
            }

            return res;
        }
        /// <summary>
        /// Asks the native library for the account web URL of the given path and reads it from the
        /// result JSON; any non-success result gives null.
        /// </summary>
        public string getAcccountUrl(string path)
        {
            var result = new Result(PbxAcc_GetAccountUrl(_handle, path));
            if (!result.IsSuccess())
            {
                return null;
            }
            return result.getJson().getString("");
        }
        public string getAccountSettingsUrl()
        {
            return getAcccountUrl("/profile/personal/general");
        }
        public string getManageLicensesUrl()
        {
            return getAcccountUrl("/dashboard");
        }

        /// <summary>
        /// Static, so one subscription covers every Account instance; raised at the end of Signout.
        /// </summary>
        public static event Action NeedUpdateReferralCheck;

        /// <summary>
        /// Refreshes referral availability for the fixed pack id "Toolbox" against the global
        /// LicenseManager.License, not a license passed in. outIsAvailable is set to false first,
        /// so it is false unless the native call sets it.
        /// </summary>
        public Result GetReferralProgramStatus(out bool outIsAvailable)
        {
            outIsAvailable = false;
            var packId = new StringBuilder(8096);
            packId.Append("Toolbox");
            return new Result(PbxAcc_RefreshReferralProgramStatus(_handle, LicenseManager.License.Handle, packId, ref outIsAvailable));
        }

        /// <summary>
        /// Fetches the referral download URL for pack "Toolbox" into an 8096-character buffer. A
        /// failure code that Result.IsReferralFailed accepts turns the referral program off in the
        /// settings; an exception from the call is logged and returned as Result.FAILURE with
        /// referralUrl null.
        /// </summary>
        public Result GetUrlForReferralDownload(out string referralUrl)
        {
            referralUrl = null;
            var packId = new StringBuilder(8096);
            packId.Append("Toolbox");
            uint outbufLength = 8096;
            StringBuilder out_url = new StringBuilder((int)outbufLength);

            try
            {
                var res = new Result(PbxAcc_GetUrlForReferralDownload(_handle, LicenseManager.License.Handle, packId, out_url, ref outbufLength));
                if (res.IsSuccess())
                {
                    referralUrl = out_url.ToString();
                }
                else if (Result.IsReferralFailed(res.Code))
                {
                    LicenseManager.Prefs.ReferralProgramEnabled = false;
                }
                return res;
            }
            catch (Exception ex)
            {
                Logging.PTLog("An error occurred while retrieving URL for refferal download: {0}", ex);
                return Result.FAILURE;
            }
        }

        /// <summary>
        /// Copies vendorId into a StringBuilder to fit the native signature and forwards dryRun
        /// unchanged.
        /// </summary>
        public Result SetupInviteeReferralId(string vendorId, bool dryRun)
        {
            var referralId = new StringBuilder(8096);
            referralId.Append(vendorId);
            return new Result(PbxAcc_SetupInviteeReferralId(_handle, referralId, dryRun));
        }
    }
}
