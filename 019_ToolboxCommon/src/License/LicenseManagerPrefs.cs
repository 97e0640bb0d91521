/*
 * Holds the license-related preferences as dependency properties of an AsyncToolPreferences store
 * named LicenseManager, read and written through GetValueAsync and SetValueAsync. Date values are
 * kept as strings and converted by dateFromString and stringFromDate in paired properties. The
 * constructor arms a Win32 registry change notification on the store's key; each signal reloads
 * the preferences through Utils.execInDispatcher and re-arms the watch, and the finalizer releases
 * the wait. LicenseManager creates an instance in its static constructor as Prefs and reads the
 * web domain and notification state from it.
 */
using System;
using System.Windows;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace ToolboxCommon.License
{
    public class LicenseManagerPrefs
        : AsyncToolPreferences
    {
        /// <summary>
        /// Most properties register an AsyncPropertyMetadata default: an empty string, zero, false,
        /// DoNotShow or null.
        /// </summary>
        public static readonly DependencyProperty LicLastUsedEmailProp =
            DependencyProperty.Register("LicLastUsedEmail", typeof(String), typeof(LicenseManagerPrefs)
                , new AsyncPropertyMetadata(""));
        public static readonly DependencyProperty WebDomainProp =
            DependencyProperty.Register("WebDomain", typeof(String), typeof(LicenseManagerPrefs)
                , new AsyncPropertyMetadata(""));
        public static readonly DependencyProperty HeartBeatIntervalSecsProp =
            DependencyProperty.Register("HeartBeatIntervalSecs", typeof(int), typeof(LicenseManagerPrefs)
                , new AsyncPropertyMetadata(0));
        public static readonly DependencyProperty HeartBeatNextDateStoreProp =
            DependencyProperty.Register("HeartBeatNextDateStore", typeof(String), typeof(LicenseManagerPrefs)
                , new AsyncPropertyMetadata(""));
        public static readonly DependencyProperty ReferralProgramEnabledProp =
                DependencyProperty.Register("ReferralProgramEnabled", typeof(bool), typeof(LicenseManagerPrefs)
                    , new AsyncPropertyMetadata(false));
        public static readonly DependencyProperty BonusActivationsToShowProp =
                DependencyProperty.Register("BonusActivationsToShow", typeof(int), typeof(LicenseManagerPrefs)
                    , new AsyncPropertyMetadata(0));
        /// <summary>
        /// Registered without metadata, so its default is the type default, null, and not the empty
        /// string used by the heartbeat and referral-status date stores.
        /// </summary>
        public static readonly DependencyProperty ReferralBannerShowStartDateStoreProp =
                DependencyProperty.Register("ReferralBannerShowStartDateStore", typeof(String), typeof(LicenseManagerPrefs)
                    , null);
        public static readonly DependencyProperty BonusBannerHiddenProp =
                DependencyProperty.Register("BonusBannerHidden", typeof(bool), typeof(LicenseManagerPrefs)
                    , new AsyncPropertyMetadata(false));
        /// <summary>
        /// Like ReferralBannerShowStartDateStore, this has a null default because no metadata is
        /// given.
        /// </summary>
        public static readonly DependencyProperty NextReminderDateStoreProp =
                 DependencyProperty.Register("NextReminderDateStore", typeof(String), typeof(LicenseManagerPrefs)
                    , null);
        public static readonly DependencyProperty DoNotShowReferralProp =
                 DependencyProperty.Register("DoNotShowReferral", typeof(bool), typeof(LicenseManagerPrefs)
                     , new AsyncPropertyMetadata(false));
        public static readonly DependencyProperty CheckReferralStatusIntervalSecsProp =
          DependencyProperty.Register("CheckReferralStatusIntervalSecs", typeof(int), typeof(LicenseManagerPrefs)
          , new AsyncPropertyMetadata(0));
        public static readonly DependencyProperty CheckReferralStatusDateStoreProp =
          DependencyProperty.Register("CheckReferralStatusDateStore", typeof(String), typeof(LicenseManagerPrefs)
          , new AsyncPropertyMetadata(""));

        public static readonly DependencyProperty ShownNotificationTypeProp =
          DependencyProperty.Register("ShownNotificationType", typeof(LicenseNotificationType), typeof(LicenseManagerPrefs)
          , new AsyncPropertyMetadata(LicenseNotificationType.DoNotShow));
        /// <summary>
        /// Nullable DateTime with a null default, so an unset value reads back as null through
        /// ShownNotificationDate.
        /// </summary>
        public static readonly DependencyProperty ShownNotificationDateProp =
          DependencyProperty.Register("ShownNotificationDate", typeof(DateTime?), typeof(LicenseManagerPrefs)
          , new AsyncPropertyMetadata(null));
        public static readonly DependencyProperty EndOfGraceNotificationSentProp =
          DependencyProperty.Register("EndOfGraceNotificationSent", typeof(bool), typeof(LicenseManagerPrefs)
          , new AsyncPropertyMetadata(false));

        public static readonly DependencyProperty PreBetaLicenseUuidProp = DependencyProperty.Register("PreBetaLicenseUuid", typeof(String), typeof(LicenseManagerPrefs)
                , new AsyncPropertyMetadata(""));

        public static readonly DependencyProperty LastFbTokenProp = DependencyProperty.Register("LastFbToken", typeof(String), typeof(LicenseManagerPrefs)
                , new AsyncPropertyMetadata(""));

        /// <summary>
        /// Auto-reset event signaled by the registry notification; the registered wait keeps
        /// listening (executeOnlyOnce is false) and calls onRegistryChange on a pool thread on
        /// every signal.
        /// </summary>
        readonly AutoResetEvent _changeEvn = new AutoResetEvent(false);
        System.Threading.RegisteredWaitHandle _changeHandle;

        public LicenseManagerPrefs() : base("LicenseManager")
        {
            // The wait is registered first with an infinite timeout (-1), so timedOut stays false.
            // The asynchronous notification is then requested for value changes (last-set) on this
            // key only, with subkeys not watched.
            _changeHandle = ThreadPool.RegisterWaitForSingleObject(_changeEvn, onRegistryChange, null, -1, false);
            Win32Api.RegNotifyChangeKeyValue(this.RegKey.Handle.DangerousGetHandle(),
                            false,
                            Win32Api.RegNotifyFlags.REG_NOTIFY_CHANGE_LAST_SET,
                            _changeEvn.SafeWaitHandle.DangerousGetHandle(),
                            true);
        }

        /// <summary>
        /// Appends a trailing backslash to the shared tools path.
        /// </summary>
        protected override string getRegKeyPath()
        {
            return CommonDefines.ToolsRegPath + "\\";
        }

        /// <summary>
        /// A Win32 registry notification fires once per request, so the watch is re-armed after
        /// each reload. When there is no dispatcher or LazyInitialize is true, the method returns
        /// without reloading or re-arming, and later changes are not picked up.
        /// </summary>
        private void onRegistryChange(object state, bool timedOut)
        {
            if (Application.Current?.Dispatcher != null)
            {
                if (LicenseManager.LazyInitialize)
                {
                    return;
                }
                Utils.execInDispatcher(() =>
                {
                    try
                    {
                        // Reload failures are swallowed so that an exception does not leave the
                        // dispatcher callback.
                        this.load();
                    }
                    catch
                    {
                        // ignored
                    }
                });
                Win32Api.RegNotifyChangeKeyValue(this.RegKey.Handle.DangerousGetHandle(),
                                false,
                                Win32Api.RegNotifyFlags.REG_NOTIFY_CHANGE_LAST_SET,
                                _changeEvn.SafeWaitHandle.DangerousGetHandle(),
                                true);
            }
        }

        /// <summary>
        /// Unregisters the pool wait, handing it the event to signal, and then closes the event.
        /// </summary>
        ~LicenseManagerPrefs()
        {
            if (_changeHandle != null)
            {
                _changeHandle.Unregister(_changeEvn);
            }
            if (_changeEvn != null)
            {
                _changeEvn.Close();
            }
        }


        public String LicLastUsedEmail
        {
            get { return GetValueAsync(LicLastUsedEmailProp) as String; }
            set { SetValueAsync(LicLastUsedEmailProp, value); }
        }

        /// <summary>
        /// WebDomain, HeartBeatIntervalSecs and CheckReferralStatusIntervalSecs have getters only,
        /// so this class reads them but never writes them.
        /// </summary>
        public String WebDomain
        {
            get { return GetValueAsync(WebDomainProp) as String; }
        }

        public int HeartBeatIntervalSecs
        {
            get { return (int)GetValueAsync(HeartBeatIntervalSecsProp); }
        }

        public String HeartBeatNextDateStore
        {
            get { return GetValueAsync(HeartBeatNextDateStoreProp) as String; }
            set { SetValueAsync(HeartBeatNextDateStoreProp, value); }
        }

        /// <summary>
        /// Date wrapper: like the other DateTime properties here, it reads and writes its matching
        /// Store string through dateFromString and stringFromDate.
        /// </summary>
        public DateTime HeartBeatNextDate
        {
            get { return dateFromString(HeartBeatNextDateStore); }
            set { HeartBeatNextDateStore = stringFromDate(value); }
        }

        public bool ReferralProgramEnabled
        {
            get { return (bool)GetValueAsync(ReferralProgramEnabledProp); }
            set { SetValueAsync(ReferralProgramEnabledProp, value); }
        }

        public int BonusActivationsToShow
        {
            get { return (int)GetValueAsync(BonusActivationsToShowProp); }
            set { SetValueAsync(BonusActivationsToShowProp, value); }
        }

        public String ReferralBannerShowStartDateStore
        {
            get { return GetValueAsync(ReferralBannerShowStartDateStoreProp) as String; }
            set { SetValueAsync(ReferralBannerShowStartDateStoreProp, value); }
        }

        public DateTime ReferralBannerShowStartDate
        {
            get { return dateFromString(ReferralBannerShowStartDateStore); }
            set { ReferralBannerShowStartDateStore = stringFromDate(value); }
        }

        public bool BonusBannerHidden
        {
            get { return (bool)GetValueAsync(BonusBannerHiddenProp); }
            set { SetValueAsync(BonusBannerHiddenProp, value); }
        }

        public String NextReminderDateStore
        {
            get { return GetValueAsync(NextReminderDateStoreProp) as String; }
            set { SetValueAsync(NextReminderDateStoreProp, value); }
        }

        public DateTime NextReminderDate
        {
            get { return dateFromString(NextReminderDateStore); }
            set { NextReminderDateStore = stringFromDate(value); }
        }

        public bool DoNotShowReferral
        {
            get { return (bool)GetValueAsync(DoNotShowReferralProp); }
            set { SetValueAsync(DoNotShowReferralProp, value); }
        }
        public int CheckReferralStatusIntervalSecs
        {
            get { return (int)GetValueAsync(CheckReferralStatusIntervalSecsProp); }
        }

        public String CheckReferralStatusDateStore
        {
            get { return GetValueAsync(CheckReferralStatusDateStoreProp) as String; }
            set { SetValueAsync(CheckReferralStatusDateStoreProp, value); }
        }


        public DateTime CheckReferralStatusDate
        {
            get { return dateFromString(CheckReferralStatusDateStore); }
            set { CheckReferralStatusDateStore = stringFromDate(value); }
        }
        public LicenseNotificationType ShownNotificationType
        {
            get { return (LicenseNotificationType)GetValueAsync(ShownNotificationTypeProp); }
            set { SetValueAsync(ShownNotificationTypeProp, value); }
        }
        public DateTime? ShownNotificationDate
        {
            // The as cast yields null both when the value is unset and when the stored value is
            // not a DateTime.
            get { return GetValueAsync(ShownNotificationDateProp) as DateTime?; }
            set { SetValueAsync(ShownNotificationDateProp, value); }
        }
        public bool EndOfGraceNotificationSent
        {
            get { return (bool)GetValueAsync(EndOfGraceNotificationSentProp); }
            set { SetValueAsync(EndOfGraceNotificationSentProp, value); }
        }

        /// <summary>
        /// Resets the last shown notification to DoNotShow with no date;
        /// LicenseManager.licenseApplied calls this after a successful activation.
        /// </summary>
        public void clearHeartBeat()
        {
            ShownNotificationType = LicenseNotificationType.DoNotShow;
            ShownNotificationDate = null;
        }

        public String PreBetaLicenseUuid
        {
            get { return GetValueAsync(PreBetaLicenseUuidProp) as String; }
            set { SetValueAsync(PreBetaLicenseUuidProp, value); }
        }

        public String LastFbToken
        {
            get { return GetValueAsync(LastFbTokenProp) as String; }
            set { SetValueAsync(LastFbTokenProp, value); }
        }
    }
}
