/*
 * Exposes an account's license, held by the native library behind a handle. Native status codes
 * become PbxException for queries and Result objects for operations. Each date or flag getter
 * fetches and parses the whole license JSON again through Info, so successive calls can see
 * different data after an activation or renewal. Activation, trial and renewal share
 * finishLicenseCall, which raises the matching event on success, traces and updates the heartbeat.
 * The referral helpers combine the server-side program state with dates and flags kept in
 * LicenseManager.Prefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace ToolboxCommon.License
{
    /// <summary>
    /// Wraps the native license handle of the signed-in account. Validity and status come from the
    /// library; dates and flags are read from the license JSON (the same keys as Subscription).
    /// </summary>
    public class License : BaseEntity
    {
        #region DLL Wrapper

        /// <summary>
        /// The IntPtr-returning calls hand back a result handle that Result wraps; the
        /// int-returning calls give a status code checked with Result.IsFailed.
        /// </summary>
        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxLic_ActivateWithKey(IntPtr hLicense, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string hwid);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxLic_ActivateWithLicenseUuid(IntPtr hLicense, [MarshalAs(UnmanagedType.LPStr)] string uuid);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxLic_ActivateWithReferralId(IntPtr hLicense);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxLic_GetTrial(IntPtr hLicense);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxLic_Renew(IntPtr hLicense);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxLic_Reset(IntPtr hLicense);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxLic_GetRenewUrl(IntPtr hLicense, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string uuid);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxLic_GetSubscriptions(IntPtr hLicense);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PbxLic_GetSubscriptionDetails(IntPtr hLicense, [MarshalAs(UnmanagedType.LPStr)] string uuid);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxLicInfo_IsValid(IntPtr hLicense, ref uint isValid);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxLicInfo_GetStatus(IntPtr hLicense, ref int status);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxLicInfo_GetRawAsJson(IntPtr hLicense, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outJson, ref uint bufLength);

        [DllImport("License.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PbxLicInfo_GetPreBetaLicenseUuid(IntPtr hLicense, [MarshalAs(UnmanagedType.LPStr)] StringBuilder outUuid, ref uint bufLength);

        #endregion

        public event Action LicenseActivated;
        public event Action TrialSignedIn;

        internal License(Account account)
        {
            // The new handle is written into _handle and tied to the account's handle. A failed
            // status throws, so no License object exists without a handle.
            int status = Pbx_CreateLicense(account._handle, ref _handle);
            if (Result.IsFailed(status))
                throw new PbxException("Create license error: {0}", status);
        }

        public bool IsValid()
        {
            uint isValid = 0;
            int status = PbxLicInfo_IsValid(_handle, ref isValid);
            if (Result.IsFailed(status))
                throw new PbxException("IsValid error: {0}", status);
            // Any nonzero flag counts as valid.
            return isValid != 0;
        }

        public int GetStatus()
        {
            int licStatus = 0;
            int status = PbxLicInfo_GetStatus(_handle, ref licStatus);
            if (Result.IsFailed(status))
                throw new PbxException("GetStatus error: {0}", status);
            return licStatus;
        }

        public LicenseStatus getLicenseStatus()
        {
            // The cast is unchecked, so a status number the enum does not name still comes through
            // as a LicenseStatus value.
            return (LicenseStatus)GetStatus();
        }

        public string GetRawAsJson()
        {
            return execGetString(PbxLicInfo_GetRawAsJson, 0);
        }

        public string GetLoadedPreBetaLicenseUuid()
        {
            return execGetString(PbxLicInfo_GetPreBetaLicenseUuid, 0);
        }

        /// <summary>
        /// Not cached: each access asks the library for fresh JSON and parses it.
        /// GetExpirationDate, for example, can fetch it twice.
        /// </summary>
        private JsonData Info { get { return new JsonData(GetRawAsJson()); } }

        private DateTime? getDate(string key)
        {
            return PbxUtils.parseDateFromJson(Info.getString(key));
        }

        public string GetUuid() { return Info.getString("uuid"); }
        public string GetKey() { return Info.getString("lic_key"); }
        public DateTime? GetActivationDate() { return getDate("activated_at"); }
        public DateTime? GetMainPeriodEndDate() { return getDate("main_period_ends_at"); }
        public DateTime? GetGracePeriodEndDate() { return getDate("grace_period_ends_at"); }

        /// <summary>
        /// The license works until the grace period ends; without a grace period, until the main
        /// period ends.
        /// </summary>
        public DateTime? GetExpirationDate() { return GetGracePeriodEndDate() ?? GetMainPeriodEndDate(); }

        public bool mainDateReached()
        {
            DateTime? mainEnd = GetMainPeriodEndDate();
            // A license without a main period end never counts as reached.
            return mainEnd != null && DateTime.UtcNow >= mainEnd.Value;
        }

        public bool IsTrial() { return Info.getBool("is_trial") == true; }
        public bool isAutoRenewable() { return Info.getBool("is_auto_renewable") == true; }
        public bool isBusiness() { return Info.getString("edition") == "business"; }
        public bool isAnyLicensePresent() { return !string.IsNullOrEmpty(GetUuid()); }

        public bool IsExpired()
        {
            var status = getLicenseStatus();
            // Only these two states count as expired; every other status returns false here.
            return status == LicenseStatus.InSignedTrialExpired || status == LicenseStatus.ActivatedExpired;
        }

        /// <summary>
        /// Both checks return false for a non-trial license, whatever its validity.
        /// </summary>
        public bool IsTrialExpired() { return IsTrial() && !IsValid(); }
        public bool IsValidTrial() { return IsTrial() && IsValid(); }
        /// <summary>
        /// Anonymous means a trial held while no account is signed in.
        /// </summary>
        public bool IsTrialAnonymous() { return IsTrial() && !LicenseManager.Account.IsSignedIn(); }

        public bool IsLicenseForPDVirtualMachine() { return LicenseManager.LicensePD != PDLicenseResult.None; }
        public bool IsLicenseFromPD() { return IsLicenseForPDVirtualMachine(); }

        public string LicenseTypeString
        {
            get
            {
                // An empty uuid means no license at all. It is checked before the type, so a
                // missing license never shows as Subscription.
                if (!isAnyLicensePresent())
                    return "No license";
                // Trial is tested before edition, so a business trial shows as Trial.
                return IsTrial() ? "Trial" : isBusiness() ? "Business" : "Subscription";
            }
        }

        public string LicenseInfo
        {
            // A null expiration prints as an empty field.
            get { return string.Format("Type: {0}\nStatus: {1}\nExpiration: {2}\n", LicenseTypeString, getLicenseStatus(), GetExpirationDate()); }
        }

        private Result finishLicenseCall(IntPtr hResult, string traceMsg, Action onSuccess)
        {
            // The trace and heartbeat update run whether the call succeeded or not; only the event
            // waits for success.
            Result res = new Result(hResult);
            if (res.IsSuccess())
                onSuccess?.Invoke();
            LicenseManager.traceInfo(traceMsg);
            Heartbeat.update();
            return res;
        }

        public Result ActivateWithKey(string key, string hwid)
        {
            return finishLicenseCall(PbxLic_ActivateWithKey(_handle, PbxUtils.StringToUtf8Str(key), hwid), "activate", LicenseActivated);
        }

        public Result ActivateWithLicenseUuid(string uuid)
        {
            return finishLicenseCall(PbxLic_ActivateWithLicenseUuid(_handle, uuid), "activate_uuid", LicenseActivated);
        }

        /// <summary>
        /// Activates with the referral id set up on the account; the callback runs on the dispatcher.
        /// </summary>
        public void ActivateWithReferralId(Action<Result> activationFinished)
        {
            // The native call runs on a thread pool thread so the caller is not blocked.
            // LicenseActivated is therefore raised on that thread, while activationFinished is
            // passed to the dispatcher.
            Task.Run(() =>
            {
                Result res = finishLicenseCall(PbxLic_ActivateWithReferralId(_handle), "activate_referral", LicenseActivated);
                Utils.execInDispatcher(() => activationFinished(res));
            });
        }

        public Result GetTrial()
        {
            return finishLicenseCall(PbxLic_GetTrial(_handle), "trial", TrialSignedIn);
        }

        public Result Renew()
        {
            // Null means a renewal raises no event.
            return finishLicenseCall(PbxLic_Renew(_handle), "renew", null);
        }

        public Result Reset()
        {
            // Unlike the other operations, the native call returns a plain status code, and the
            // call is not traced.
            Result res = new Result(PbxLic_Reset(_handle));
            Heartbeat.update();
            return res;
        }

        /// <summary>
        /// Throws PbxException when the library can't give the URL.
        /// </summary>
        public string GetRenewUrl(string key = null, string uuid = null)
        {
            Result res = new Result(PbxLic_GetRenewUrl(_handle, key, uuid));
            if (res.IsFailed())
                throw new PbxException("GetRenewUrl error: {0}", res.Code);
            return res.getJson().getString("");
        }

        private JsonData getJsonResult(IntPtr hResult)
        {
            Result res = new Result(hResult);
            // A failed call yields a JSON null instead of throwing.
            return res.IsSuccess() ? res.getJson() : new JsonData("null");
        }

        public JsonData getSubscriptionDetails(string uuid)
        {
            return getJsonResult(PbxLic_GetSubscriptionDetails(_handle, uuid));
        }

        public JsonData getAllSubscriptions()
        {
            return getSubscriptionDetails(null);
        }

        public List<Subscription> getSubscriptionsList()
        {
            JsonData list = getJsonResult(PbxLic_GetSubscriptions(_handle));
            var subscriptions = new List<Subscription>();
            for (int i = 0; i < list.Count; ++i)
                subscriptions.Add(new Subscription(list.getValue(i)));
            return subscriptions;
        }

        public Subscription getSubscriptionInfo()
        {
            return new Subscription(Info);
        }

        /// <summary>
        /// Bonus subscriptions name the license they extend in is_bonus_for.
        /// </summary>
        public int GetBonusCount()
        {
            string uuid = GetUuid();
            // Without a license uuid no bonus can point to it, so the subscription list is not
            // fetched.
            return string.IsNullOrEmpty(uuid) ? 0 : getSubscriptionsList().Count(s => s.BonusFor == uuid);
        }

        /// <summary>
        /// Compares with the state read before a renewal. The banner counts months: the extension of
        /// the same license, or three months per bonus when the license changed.
        /// </summary>
        public void sendNotificationIfNewBonusFound(int prevBonusCount, DateTime? prevExpirationDate, string prevUuid)
        {
            // Example: two bonuses before and three now gives added = 1. No new bonus returns
            // without touching prefs.
            int added = GetBonusCount() - prevBonusCount;
            if (added <= 0)
                return;
            DateTime? expiration = GetExpirationDate();
            // Same uuid: if the expiration moved by 91 days, 91 / 30 ≈ 3.03 rounds to 3 months. A
            // new uuid or a missing date uses added × 3 instead; for example, 2 bonuses give 6.
            int months = prevUuid == GetUuid() && expiration.HasValue && prevExpirationDate.HasValue
                ? (int)Math.Round((expiration.Value - prevExpirationDate.Value).TotalDays / 30) : added * 3;
            // The months add to any count not yet shown, and the banner is unhidden so it appears
            // even if the user closed it before.
            LicenseManager.Prefs.BonusActivationsToShow += months;
            LicenseManager.Prefs.BonusBannerHidden = false;
            LicenseNotifications.sendNewBonusNotification();
        }

        /// <summary>
        /// With refresh the state is asked from the server (signed-in users only); storeState then
        /// keeps it in prefs. Otherwise the stored state is returned.
        /// </summary>
        public bool IsReferralProgramActive(bool refresh, bool storeState)
        {
            // Licenses for the PD virtual machine never take part, and the stored state is left
            // unchanged for them.
            if (IsLicenseForPDVirtualMachine())
                return false;
            bool available;
            // The stored state is returned when no refresh is asked for, nobody is signed in or
            // the server query fails; available is used only after a successful query.
            if (!refresh || !LicenseManager.Account.IsSignedIn() || LicenseManager.Account.GetReferralProgramStatus(out available).IsFailed())
                return LicenseManager.Prefs.ReferralProgramEnabled;
            if (storeState)
                LicenseManager.Prefs.ReferralProgramEnabled = available;
            return available;
        }

        public bool IsReferralProgramAvailable(bool refresh)
        {
            return IsReferralProgramActive(refresh, true);
        }

        /// <summary>
        /// Error panels show the banner only once the license has lapsed; checkDate waits for the
        /// random start date and the user's reminder date.
        /// </summary>
        public bool CanReferralBannerShow(bool showOnErrorPanel, bool checkDate)
        {
            // Uses only the stored program state, without a server call.
            if (!IsReferralProgramActive(false, false) || LicenseManager.Prefs.DoNotShowReferral || IsTrialAnonymous())
                return false;
            // On an error panel, a license that is still valid hides the banner.
            if (showOnErrorPanel && IsValid())
                return false;
            DateTime now = DateTime.UtcNow;
            // Both dates must be reached; a start date still at DateTime.MinValue passes at once.
            return !checkDate || (now >= LicenseManager.Prefs.ReferralBannerShowStartDate && now >= LicenseManager.Prefs.NextReminderDate);
        }

        /// <summary>
        /// Picks the banner start date once, one to seven days ahead, so that not every user sees
        /// the banner on the same day.
        /// </summary>
        public void SetRandomShowReferralDate()
        {
            // DateTime.MinValue marks a date never picked, so repeated calls keep the first
            // choice.
            if (LicenseManager.Prefs.ReferralBannerShowStartDate == DateTime.MinValue)
                LicenseManager.Prefs.ReferralBannerShowStartDate = DateTime.UtcNow.AddDays(new Random().Next(1, 8));
        }

        public void SetReferralReminderInAWeek()
        {
            // Counted from now and replaces any earlier reminder date, so each call moves the
            // reminder to a week ahead.
            LicenseManager.Prefs.NextReminderDate = DateTime.UtcNow.AddDays(7);
        }
    }
}
