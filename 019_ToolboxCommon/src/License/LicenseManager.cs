/*
 * Coordinates licensing for the toolbox applications. LicenseManager is a static façade that
 * lazily builds an Account and a License, runs sign-in, trial and activation calls on background
 * tasks, and reports results through callbacks and the LicenseStateChanged and LicenseTypeChanged
 * events, both passed to Utils.execInDispatcher. LicenseApplyInfo is an overridable policy object,
 * and canContinueWork reads its flags from the current ToolboxApplication to decide whether an
 * expired trial still permits work. ErrorMessage pairs a result code with short and long texts
 * that fall back to the symbolic name. A registry-preset activation key is read by
 * getAutoActivationKey and marked as consumed by resetAutoActivationKey, which share a hashed
 * marker in HKCU.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using ToolboxCommon.License;
using System.Security;
using System.Reflection;
using ToolboxCommon.Properties;

namespace ToolboxCommon.License
{
    /// <summary>
    /// Per-application license policy with overridable hooks; the base class denies work after
    /// every kind of expiry, and getFlags folds the three answers into one LicenseApplyInfoFlags
    /// value.
    /// </summary>
    public class LicenseApplyInfo
    {
        public virtual bool canWorkAfterAnonymousTrialExpired()
        {
            return false;
        }
        public virtual bool canWorkAfterSignedTrialExpired()
        {
            return false;
        }
        public virtual bool canWorkAfterLicenseExpired()
        {
            return false;
        }
        /// <summary>
        /// Example: a subclass that overrides only canWorkAfterSignedTrialExpired to return true
        /// gets WorkAfterSignedTrialExpired alone, and the base class gets None.
        /// </summary>
        public LicenseApplyInfoFlags getFlags()
        {
            LicenseApplyInfoFlags flags = LicenseApplyInfoFlags.None;
            if (canWorkAfterAnonymousTrialExpired())
            {
                flags |= LicenseApplyInfoFlags.WorkAfterAnonymousTrialExpired;
            }
            if (canWorkAfterSignedTrialExpired())
            {
                flags |= LicenseApplyInfoFlags.WorkAfterSignedTrialExpired;
            }
            if (canWorkAfterLicenseExpired())
            {
                flags |= LicenseApplyInfoFlags.WorkAfterLicenseExpired;
            }
            return flags;
        }
        /// <summary>
        /// Looks for the test marker argument followed by license key, email and password; for args
        /// {marker, key, mail, pass} the marker is at index 0 and Length 4 &gt; 3, so the three
        /// values are stored in TestSetupWrapper and its TestInitialize result is returned.
        /// </summary>
        public static bool isRunFromTestWithAutoLicense(string[] args)
        {
            int testArgIndex = Array.IndexOf(args, Defines.RunAsTestArgument);
            if (testArgIndex >= 0)
            {
                Logging.PTLog("CEP disabled by command line argument");
                // CEP is disabled as soon as the marker is present, even when fewer than three
                // values follow and the method falls through to return false.
                CEP.disable();
                if (args.Length > testArgIndex + 3)
                {
                    TestSetupWrapper.licenseKey = args[testArgIndex + 1];
                    TestSetupWrapper.email = args[testArgIndex + 2];
                    TestSetupWrapper.password = args[testArgIndex + 3];
                    // Key and password are masked in the log; only the email is written out.
                    Logging.PTLogExt("License key: ***" +
                        "\nEmail address: " + TestSetupWrapper.email +
                        "\nPassword: ***");
                    return TestSetupWrapper.TestInitialize();
                }
            }
            Logging.PTLog("Not run from auto test");
            return false;
        }
        /// <summary>
        /// The default reaction starts another process from the entry assembly's file location; it
        /// does not end the current process.
        /// </summary>
        public virtual void processLicenseExpired()
        {
            Process.Start(Assembly.GetEntryAssembly().Location);
        }
        public virtual void showLicenseRenewError(Result renewError)
        {
            // Passes the numeric error code to the agent executable as a string argument after the
            // renew-error switch.
            Utils.runToolboxComponent(Defines.AgentExeName, new string[] { Defines.AgentShowRenewErrorParam, renewError.Code.ToString() });
        }
        public virtual bool checkRunFromTestWithAutoLicense(string[] args)
        {
            return isRunFromTestWithAutoLicense(args);
        }
        /// <summary>
        /// Empty defaults; subclasses override this hook and the next two when they have such UI.
        /// </summary>
        public virtual void showGDPR(string url, string consentId)
        {
        }
        public virtual void loadAppropriateBanner()
        {
        }
        public virtual void showAboutWindow()
        {
        }
        public virtual void handleLisenceArguments(String[] args)
        {
            // Forwards the argument that follows --notification-license to
            // LicenseNotifications.perfomNotificationAction.
            int indexNotification = Array.IndexOf(args, "--notification-license");
            if (indexNotification > 0)
            {
                LicenseNotifications.perfomNotificationAction(args[indexNotification + 1]);
            }
        }
    }
    /////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Represent a result of call, usually encapsulates error code and, optionally, error message.
    /// </summary>
    public class ErrorMessage
    {
        public readonly int Code;
        public string SymbolicName { get; private set; }
        private string pShortMessage;
        private string pLongMessage;
        /// <summary>
        /// Both message properties are computed on each read: an empty stored text shows
        /// SymbolicName instead, and a non-empty one is run through StringSubsitution.ReplaceParams
        /// with Buttons.
        /// </summary>
        public string ShortMessage { get { return PreprocessMessage(pShortMessage); } }
        public string LongMessage { get { return PreprocessMessage(pLongMessage); } }
        public string[] Buttons { get; private set; }

        /// <summary>
        /// Convenience overload that supplies an empty button array, so Buttons is not null when
        /// this constructor is used.
        /// </summary>
        public ErrorMessage(int code, String symbolicName, String shortMsg, String longMsg) : this(code, symbolicName, shortMsg, longMsg, new string[] { }) { }

        private string PreprocessMessage(string msg)
        {
            if(String.IsNullOrEmpty(msg))
            {
                return SymbolicName;
            }
            return StringSubsitution.ReplaceParams(msg, Buttons);
        }

        public ErrorMessage(int code, String symbolicName, String shortMsg, String longMsg, string[] buttons)
        {
            this.Code = code;
            this.pShortMessage = shortMsg;
            this.pLongMessage = longMsg;
            this.Buttons = buttons;
            this.SymbolicName = symbolicName;
        }
    }

    /////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Provides high-level management of license state of Premium Toolboxes.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Both events are raised only through raiseLicenseStateChanged and
        /// raiseLicenseTypeChanged, which hand the invocation to Utils.execInDispatcher instead of
        /// calling handlers on the background task.
        /// </summary>
        public static event Action<Result> LicenseStateChanged;
        public static event Action LicenseTypeChanged;
        /// <summary>
        /// When true, createLicenseInfo skips Heartbeat.update and LicenseManagerPrefs stops
        /// reloading on registry changes.
        /// </summary>
        public static bool LazyInitialize { get; set; } = false;

        public static readonly TimeSpan DEFAULT_TRIAL_LENGTH = TimeSpan.FromDays(14);

        /// <summary>
        /// Registry value names: the preset key and install ID are read from HKLM, and the
        /// consumed-key marker is stored in HKCU.
        /// </summary>
        const string REG_KEY_STORE = "ActivationKey";
        const string REG_INSTALL_ID_STORE = "InstallID";
        const string REG_ACTIVATION_ID_STORE = "ActivationID";

        private static Account _account;
        private static License _license;

        /// <summary>
        /// Runs before the first use of any member; Account and License are not built here but on
        /// their first access.
        /// </summary>
        static LicenseManager()
        {
            ProductInfo = new ProductInfo();
            Prefs = new LicenseManagerPrefs();
            LicensePD = PDIntegration.getLicense();
            PreBetaLicense = new PreBetaLicense();
            BaseEntity.Pbx_Init(2);
        }

        public static ProductInfo ProductInfo { get; }
        public static LicenseManagerPrefs Prefs { get; }
        public static PDLicenseResult LicensePD { get; }
        public static PreBetaLicense PreBetaLicense { get; }

        /// <summary>
        /// Reading Account or License builds whichever is missing through createLicenseInfo.
        /// </summary>
        public static Account Account
        {
            get
            {
                if (_account == null)
                {
                    createLicenseInfo();
                }
                return _account;
            }
        }

        public static License License
        {
            get
            {
                if (_license == null)
                {
                    createLicenseInfo();
                }
                return _license;
            }
        }

        /// <summary>
        /// Account is created before License because the License constructor takes it; existing
        /// instances are kept, so repeat calls only reapply the web domain, the heartbeat and the
        /// trace.
        /// </summary>
        public static void createLicenseInfo()
        {
            if (_account == null)
                _account = new Account();
            if (_license == null)
                _license = new License(_account);
            if (!string.IsNullOrEmpty(Prefs.WebDomain))
                _license.SetWebDomain(Prefs.WebDomain, _account, _license);
            if (!LazyInitialize)
                Heartbeat.update();
            traceInfo("init");
        }
        /// <summary>
        /// Dereferences _account and _license, so it must not run before createLicenseInfo has
        /// filled them.
        /// </summary>
        public static void traceInfo(string msg)
        {
            Logging.PTLog("lic/{0}: ver={1}, signed={2}, valid={3}, status={4}, exp={5}, grace={6}, main={7}, trial={8}, pd={9}, business={10}", msg, Utils.toProperString(Utils.getAssemblyVersion(false)), _account.IsSignedIn(), _license.IsValid(), _license.GetStatus(), _license.GetExpirationDate(), _license.GetGracePeriodEndDate(), _license.GetMainPeriodEndDate(), _license.IsTrial(), LicensePD, _license.isBusiness());
        }
        public static Result CreateNewAccount(String email, String password, String name, string consentId)
        {
            return Account.CreateAccount(email, password, name, consentId);
        }

        public static bool IsExpired
        {
            get
            {
                return License.IsExpired();
            }
        }

        /// <summary>
        /// When no flags are passed, they come from the current ToolboxApplication's policy. An
        /// expired signed trial is allowed only with WorkAfterSignedTrialExpired, active signed
        /// trials and activated licenses (including the grace period) pass, and every other status
        /// defers to License.IsValid.
        /// </summary>
        public static bool canContinueWork(LicenseApplyInfoFlags? flags = null)
        {
            ToolboxApplication app = Application.Current as ToolboxApplication;
            if (flags is null && app is object)
            {
                flags = app.getLicenseApplyInfo().getFlags();
            }
            switch (License.getLicenseStatus())
            {
                case LicenseStatus.InSignedTrialExpired:
                    if ((flags & LicenseApplyInfoFlags.WorkAfterSignedTrialExpired) ==
                            LicenseApplyInfoFlags.None)
                    {
                        return false;
                    }
                    return true;
                case LicenseStatus.InSignedTrial:
                case LicenseStatus.Activated:
                case LicenseStatus.ActivatedInGracePeriod:
                    return true;
                default:
                    return License.IsValid();
            }
        }

        /// <summary>
        /// Returns -1 when there is no expiration date, otherwise whole calendar days from today
        /// (UTC) to the expiry, clamped at 0; an expiry three days ahead gives 3 and one already
        /// past gives 0.
        /// </summary>
        public static int DaysLeft ()
        {
            int daysLeft = -1;
            DateTime? expirationDate = License.GetExpirationDate();
            if(expirationDate != null) {
                daysLeft = (int)(expirationDate.Value.Date - DateTime.UtcNow.Date).TotalDays;
                if(daysLeft < 0) {
                    daysLeft = 0;
                }
            }
            return daysLeft;
        }

        public static String GetSuggestFeatureUrl()
        {
            return Account.GetSuggestFeatureUrl();
        }

        /// <summary>
        /// Signs in on a pool thread; through Utils.execInDispatcher the callback receives the
        /// result and whether terms of service must be accepted.
        /// </summary>
        public static void signIn(Action<Result, bool> signInFinished, string email, string password)
        {
            Task.Run(() =>
            {
                Result res = Account.AuthWithLogin(email, password, out bool tosRequired);
                Utils.execInDispatcher(() => signInFinished(res, tosRequired));
            });
        }

        /// <summary>
        /// Try to activate trial with existing account (which must be signed in)
        /// </summary>
        /// <returns>false if trial activation can't be accepted (has been done or in progress,
        /// or signed account isn't exist).</returns>
        public static bool takeTrial(Action<Result> actionFinished = null)
        {
            if (Account.IsSignedIn())
            {
                Task.Run(() =>
                {
                    Result res = License.GetTrial();
                    Utils.execInDispatcher(() => takeTrialFinished(actionFinished, res));
                });
                return true;
            }
            // With nobody signed in, the callback runs synchronously with FAILURE before false is
            // returned.
            actionFinished?.Invoke(Result.FAILURE);
            return false;
        }

        /// <summary>
        /// Order: referral availability check, state-change event, post-apply cleanup on success,
        /// then the caller's callback.
        /// </summary>
        private static void takeTrialFinished(Action<Result> actionFinished, Result res)
        {
            if (res.IsFailed())
                Logging.PTLog("Can't get trial license {0}", res.Message);
            else
                CEP.log("TrialStarted", null, new CEPDictionary { { "IsAnonymous", "false" } });
            checkAndStartReferralProgram();
            raiseLicenseStateChanged(res);
            licenseApplied(res);
            if (actionFinished is object)
            {
                actionFinished(res);
            }
        }
        /// <summary>
        /// Call this function after new license key is set and applied.
        /// </summary>
        public static void licenseApplied(Result res)
        {
            // Only on success: removes the pre-beta license state and clears the stored
            // notification type and date through Prefs.clearHeartBeat.
            if (res.IsSuccess())
            {
                PreBetaLicense.cleanup();
                Prefs.clearHeartBeat();
            }
        }

        /// <summary>
        /// Follows the same steps as applyLicense below; only the License activation call differs.
        /// </summary>
        public static void applyLicenseUuid(Action<Result> licenseActivated, String uuid)
        {
            Task.Run(() =>
            {
                CEP.extractLicenseInfoAndData();
                var oldLicenseTypeString = License.LicenseTypeString;
                var res = License.ActivateWithLicenseUuid(uuid);
                // LicenseTypeChanged fires only on success when an earlier license existed and its
                // type string changed; any other outcome, including success with an unchanged
                // type, resets the CEP license JSON data.
                if (res.IsSuccess() && oldLicenseTypeString != "No license" && License.LicenseTypeString != oldLicenseTypeString)
                {
                    raiseLicenseTypeChanged();
                }
                else
                {
                    CEP.resetLicenseJsonData();
                }

                raiseLicenseStateChanged(res);
                Utils.execInDispatcher(() => licenseActivated(res));
            });
        }

        public static void applyLicense(Action<Result> licenseActivated, String key, string hwid = "")
        {
            Task.Run(() =>
            {
                CEP.extractLicenseInfoAndData();
                var oldLicenseTypeString = License.LicenseTypeString;
                var res = License.ActivateWithKey(key, hwid);
                if(res.IsSuccess() && oldLicenseTypeString != "No license" && License.LicenseTypeString != oldLicenseTypeString)
                {
                    raiseLicenseTypeChanged();
                }
                else
                {
                    CEP.resetLicenseJsonData();
                }

                raiseLicenseStateChanged(res);
                Utils.execInDispatcher(() => licenseActivated(res));
            });
        }

        public static void raiseLicenseTypeChanged()
        {
            // Copying the delegate into a local means that a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            var evn = LicenseTypeChanged;
            if(evn != null) {
                Utils.execInDispatcher(() => evn());
            }
        }

        public static void raiseLicenseStateChanged(Result result)
        {
            var evn = LicenseStateChanged;
            if(evn != null) {
                Utils.execInDispatcher(() => evn(result));
            }
        }

        /// <summary>
        /// Returns the hw_id of the first entry in the hosts array, or null when the array is
        /// empty.
        /// </summary>
        public static string getDeactivationHwId(JsonData resultData)
        {
            JsonData hosts = resultData.getValue("hosts");
            if(hosts.Count > 0)
            {
                return hosts.getValue(0).getString("hw_id");
            }
            return null;
        }

        /// <summary>
        /// Allows administrator to install MBT to all users with preset key via registry
        /// </summary>
        public static string getAutoActivationKey()
        {
            // The preset key is ignored when it is missing or empty, or when the hash of key plus
            // install ID equals the ActivationID that resetAutoActivationKey saved in HKCU;
            // otherwise it is returned decrypted.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
            {
                if(key != null)
                {
                    string keyValue = key.GetValue(REG_KEY_STORE) as string;
                    if(string.IsNullOrEmpty(keyValue))
                    {
                        return null;
                    }

                    string oldInstallID = key.GetValue(REG_INSTALL_ID_STORE) as string;
                    string fullKey = prepareFullKey(keyValue, oldInstallID);

                    using (RegistryKey activationRs = Registry.CurrentUser.OpenSubKey(CommonDefines.ToolsRegPath))
                    {
                        if (activationRs != null && (fullKey == activationRs.GetValue(REG_ACTIVATION_ID_STORE) as string)) return null;
                    }

                    return Crypto.decrypt(keyValue);
                }
            }
            return null;
        }

        private static String prepareFullKey(string key, String id)
        {
            string fullKey = key;
            if(id != null)
            {
                fullKey += id;
            }
            // MD5 of the UTF-8 bytes of the key followed by the install ID (the key alone when
            // there is no ID), as Base64; the 16 hash bytes always encode to 24 characters.
            return Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(fullKey)));
        }

        public static void checkAndStartReferralProgram()
        {
            // Calls License.IsReferralProgramAvailable with true and discards the returned value.
            License.IsReferralProgramAvailable(true);
        }

        public static Result registerReferralId()
        {
            // Without a vendor ID in the registry, no request is made and FAILURE is returned.
            String vendorId = Utils.GetVendorIdFromRegistry();
            if(!String.IsNullOrEmpty(vendorId))
            {
                return Account.SetupInviteeReferralId(vendorId, false);
            }
            return Result.FAILURE;
        }

        /// <summary>
        /// Stores the full key as activation ID in HKCU, so that the preset activation key
        /// is not applied again.
        /// </summary>
        public static void resetAutoActivationKey()
        {
            // Writes the same hash that getAutoActivationKey compares, creating the HKCU key if
            // needed; once it is written, later getAutoActivationKey calls return null for the
            // same preset key and install ID.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
            {
                if (key != null)
                {
                    string keyValue = key.GetValue(REG_KEY_STORE) as string;
                    if (!string.IsNullOrEmpty(keyValue))
                    {
                        string oldInstallID = key.GetValue(REG_INSTALL_ID_STORE) as string;
                        string fullKey = prepareFullKey(keyValue, oldInstallID);
                        using (RegistryKey activation = Registry.CurrentUser.CreateSubKey(CommonDefines.ToolsRegPath))
                        {
                            activation.SetValue(REG_ACTIVATION_ID_STORE, fullKey);
                        }
                    }
                }
            }
        }

        public static void finishOnLicenseError()
        {
            // Runs the agent with the check-license switch, opens the buy page if the trial has
            // expired, then shuts down the current application if there is one.
            Utils.runToolboxComponent(Defines.AgentExeName, new string[] { Defines.AgentCheckLicenseParam });
            if (License.IsTrialExpired())
            {
                showBuyPage("External", Utils.getCurrentToolName());
            }
            Application.Current?.Shutdown();
        }

        public static void showBuyPage(string location, string toolName)
        {
            // Positive when the expiry lies in the past, giving the number of days since then.
            var days = DateTime.Today - License.GetExpirationDate().GetValueOrDefault().Date;
            CEP.log("BuyClicked", new CEPDictionary() { { "Location", location }, { "DaysLeft", DaysLeft() }, { "ToolName", toolName}, { "TrialExpiredDays", days.TotalDays.ToString() } }, null);
            Process.Start(Links.getBuyLink());
        }
        public static Result launchRenewUrl()
        {
            try
            {
                // An empty renew URL falls back to the default from the Strings resources; a
                // PbxException keeps its code in the returned Result, and any other exception
                // yields FAILURE.
                string url = License.GetRenewUrl(null, null);
                if (string.IsNullOrEmpty(url))
                {
                    url = ToolboxCommon.Properties.Strings.license_defaultRenewUrl;
                }
                Process.Start(url);
                return Result.SUCCESS;
            }
            catch (PbxException e)
            {
                Logging.PTLog("{0}: {1}", e.Message, e.DetailedMessage);
                return new Result(e.Code);
            }
            catch(Exception e)
            {
                Logging.PTLog("Filed to show renew URL: {0}", e.Message);
            }
            return Result.FAILURE;
        }
    }
}
