/*
 * Runs a background timer that periodically renews the license, checks cloud consent and drives
 * expiry, bonus and referral notifications. The static constructor calls setup, which creates the
 * timer and picks its interval but does not start it; update starts the timer while the license is
 * valid and stops it otherwise. The first tick after setup switches from a short start interval to
 * an hourly one. Each tick does the real check only when _nextCheckDate has passed or a custom
 * interval is set. A license for a PD virtual machine skips all of this.
 */
using System;
using System.Timers;

namespace ToolboxCommon.License
{
    public static class Heartbeat
    {
        /// <summary>
        /// Stays null when setup returns early for a PD virtual machine license; updateState checks
        /// for that.
        /// </summary>
        private static Timer _timer;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first setup picks the 11-second start interval and
        /// the first tick finds the check due.
        /// </summary>
        private static DateTime _nextCheckDate;
        /// <summary>
        /// Gap that a signed-in tick adds to the current time for the next check; setup replaces it
        /// with a short custom interval when one is set.
        /// </summary>
        private static readonly TimeSpan INTERVAL_DEFAULT = TimeSpan.FromDays(7);
        private static TimeSpan _timerInterval = TimeSpan.FromHours(1);
        private static TimeSpan _timerIntervalInitial = TimeSpan.FromSeconds(11);
        private static TimeSpan _interval = INTERVAL_DEFAULT;
        /// <summary>
        /// Result of the last Renew call; reset puts it back to SUCCESS.
        /// </summary>
        public static Result LastResult { get; private set; } = Result.SUCCESS;

        static Heartbeat()
        {
            setup();
        }

        /// <summary>
        /// A HeartBeatIntervalSecs setting from 1 to 3599 replaces both the timer period and the
        /// check gap and makes the check due at once; e.g. 300 gives a 300000 ms timer and a
        /// five-minute gap. Zero, negative values and values of an hour or more take the default
        /// path: an 11-second start when the check is due, otherwise an hourly timer with the next
        /// date loaded from the settings.
        /// </summary>
        public static void setup()
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
                return;

            _timer = new Timer();
            _timer.Elapsed += (s, e) => processTimerTick();

            int interval = LicenseManager.Prefs.HeartBeatIntervalSecs;
            if (interval > 0 && interval < _timerInterval.TotalSeconds)
            {
                _interval = TimeSpan.FromSeconds(interval);
                _timer.Interval = _interval.TotalMilliseconds;
                _nextCheckDate = DateTime.UtcNow;
                Logging.LOGEXT(string.Format("Using heartbeat interval {0} seconds", _interval));
                return;
            }

            if (DateTime.UtcNow > _nextCheckDate)
            {
                _timer.Interval = _timerIntervalInitial.TotalMilliseconds;
            }
            else
            {
                _timer.Interval = _timerInterval.TotalMilliseconds;
                _nextCheckDate = LicenseManager.Prefs.HeartBeatNextDate;
            }

            Logging.LOGEXT(string.Format("Initial heartbeat interval {0} seconds, next {1}", _timer.Interval, _nextCheckDate));
        }

        internal static void reset()
        {
            LastResult = Result.SUCCESS;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this runs there, and UI
        /// work is passed to Utils.execInDispatcher.
        /// </summary>
        private static void processTimerTick()
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
                return;

            CEP.extractLicenseInfoAndData();

            // Captured before renewal so that a license type change made during this tick can be
            // detected at the end.
            var curLicenseType = LicenseManager.License.LicenseTypeString;

            // Only setup sets the 11000 ms start interval, so this switch to hourly happens on the
            // first tick after it.
            if (_timer.Interval == _timerIntervalInitial.TotalMilliseconds)
            {
                _timer.Interval = _timerInterval.TotalMilliseconds;
                Logging.LOGEXT(string.Format("Set heartbeat interval {0} seconds", _timer.Interval));
            }

            if (LicenseManager.canContinueWork(null))
            {
                License license = LicenseManager.License;

                Logging.LOGEXT(string.Format("+++ check timer: date={0}, mainDate={1}, gracePeriod={2}, expiration={3}", DateTime.UtcNow, license.GetMainPeriodEndDate(), license.GetGracePeriodEndDate(), license.GetExpirationDate()));
                Logging.LOGEXT(string.Format("\tvalid={0}, reached={1}, trial={2}, renewable={3}", license.IsValid(), license.mainDateReached(), license.IsTrial(), license.isAutoRenewable()));

                DateTime currDate = DateTime.UtcNow;

                // Any nonzero interval setting, even one setup did not use, makes every tick run
                // the check.
                if (currDate > _nextCheckDate || LicenseManager.Prefs.HeartBeatIntervalSecs != 0)
                {
                    if (LicenseManager.Account.IsSignedIn())
                    {
                        string url, consentId;
                        LicenseManager.Account.GetConsentUrl(false, out url, out consentId);
                        if (url != null)
                            Utils.execInDispatcher(() => ToolboxApplication.LicenseHandler.showGDPR(url, consentId));
                        // Moves the next check one interval ahead, seven days by default, and
                        // stores it in the settings; the renewal branch below may overwrite it.
                        LicenseManager.Prefs.HeartBeatNextDate = _nextCheckDate = currDate + _interval;
                    }

                    // Only non-trial licenses are renewed. A "deactivated" answer shows an error
                    // and stops the timer until updateState starts it again.
                    if (!LicenseManager.License.IsTrial())
                    {
                        // Bonus count, expiration and uuid are read before Renew so that
                        // sendNotificationIfNewBonusFound can compare them with the renewed
                        // license.
                        int prevBonusCounter = LicenseManager.License.GetBonusCount();
                        DateTime? prevExpDate = LicenseManager.License.GetExpirationDate();
                        var appId = LicenseManager.License.GetUuid();

                        LastResult = LicenseManager.License.Renew();

                        if (LastResult.Code == ErrorCodes.PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED)
                        {
                            Utils.execInDispatcher(() => ToolboxApplication.LicenseHandler.showLicenseRenewError(LastResult));
                            _timer.Stop();
                        }
                        else
                        {
                            LicenseNotifications.process(LastResult.IsFailed(), _interval);

                            LicenseManager.License.sendNotificationIfNewBonusFound(
                                prevBonusCounter, prevExpDate, appId);
                            if (LicenseManager.Prefs.ReferralProgramEnabled)
                            {
                                LicenseManager.License.SetRandomShowReferralDate();
                                Logging.LOGEXT(string.Format("Program status enabled. Referral Banner will be shown in : {0}", LicenseManager.Prefs.ReferralBannerShowStartDate));
                            }

                            // The next check follows the notification schedule; the cast throws
                            // InvalidOperationException if NextDateToShow is null.
                            _nextCheckDate = LicenseManager.Prefs.HeartBeatNextDate = (DateTime)LicenseNotifications.NextDateToShow;
                        }
                    }
                    else if (LicenseManager.License.IsTrialExpired() && LicenseManager.Prefs.ReferralProgramEnabled)
                    {
                        // The trial-over referral notice is sent only when now lies between one
                        // and two days after expiration; e.g. for a trial ending at hour 0, ticks
                        // from hour 24 through hour 48 send it. The banner reload below runs
                        // either way.
                        if (DateTime.UtcNow >= LicenseManager.License.GetExpirationDate().Value.AddDays(1))
                        {
                            if (DateTime.UtcNow <= LicenseManager.License.GetExpirationDate().Value.AddDays(2))
                            {
                                LicenseNotifications.sendTrialOverReferralNotification();
                                Logging.LOGEXT(string.Format("Signed Trial expired. Notification shown to user for referrals"));
                            }
                        }
                        Utils.execInDispatcher(() => ToolboxApplication.LicenseHandler.loadAppropriateBanner());
                    }
                }
                Logging.LOGEXT(string.Format("Next heartbeat date {0}", _nextCheckDate));

                // Runs on every tick where work may continue, whether or not the check was due.
                if (LicenseManager.IsExpired || LicenseManager.License.mainDateReached())
                {
                    Utils.execInDispatcher(() => ToolboxApplication.LicenseHandler.processLicenseExpired());
                }
            }

            // A changed license type raises the change event; otherwise CEP.resetLicenseJsonData
            // runs.
            if (curLicenseType != LicenseManager.License.LicenseTypeString)
            {
                LicenseManager.raiseLicenseTypeChanged();
            }
            else
            {
                CEP.resetLicenseJsonData();
            }
        }

        /// <summary>
        /// Hands the start or stop decision to updateState through Utils.execInDispatcher, skipping
        /// PD virtual machine licenses.
        /// </summary>
        public static void update()
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
                return;

            Utils.execInDispatcher(() => { updateState(); });
        }

        /// <summary>
        /// Starts the timer while the license is valid and stops it otherwise; a null timer, which
        /// setup leaves for a PD virtual machine license, is skipped.
        /// </summary>
        private static void updateState()
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
                return;

            if (_timer != null)
            {
                if (LicenseManager.License.IsValid())
                    _timer.Start();
                else
                    _timer.Stop();
            }
        }
    }
}
