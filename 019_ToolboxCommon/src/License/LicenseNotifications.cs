/*
 * Decides whether and when to show license-expiry, renewal-failure and referral toast
 * notifications, and carries out the action a user picks from one. process compares the current
 * UTC time with the license's main period end and expiration dates, picks a notification type, and
 * records the shown type and date in LicenseManager.Prefs so a type is shown once, or at most once
 * per day for repeating types. Each call also sets NextDateToShow, the time of the next due check.
 * A notification is deferred when the current time falls outside the active hours, which are read
 * lazily from the Windows Update registry settings. showNotification builds the toast; its button
 * relaunches the entry executable with '--notification-license' followed by one of the same action
 * arguments that perfomNotificationAction switches on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using ToolboxCommon.Notifications;
using ToolboxCommon.Controls;

using Microsoft.Win32;

namespace ToolboxCommon.License
{
    public class LicenseNotifications
    {
        /// <summary>
        /// Fallback active hours, 08:00 to 22:00 local time, used when the registry gives no usable
        /// values.
        /// </summary>
        private static readonly TimeSpan _startActiveHoursDefault = TimeSpan.FromHours(8);
        private static readonly TimeSpan _endActiveHoursDefault = TimeSpan.FromHours(22);

        /// <summary>
        /// Active hours as offsets from local midnight; both being zero means not loaded yet, which
        /// makes startWorkingHours and endWorkingHours call getStartWorkingHoursFromReg before use.
        /// </summary>
        private static TimeSpan _startActiveHours;
        private static TimeSpan _endActiveHours;

        /// <summary>
        /// Registry location and value names of the Windows Update active-hours settings, read from
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        public static readonly string WinUpdateUXSettingsRegPath = @"SOFTWARE\Microsoft\WindowsUpdate\UX\Settings";
        public static readonly string ActiveHoursStartName = "ActiveHoursStart";
        public static readonly string ActiveHoursEndName = "ActiveHoursEnd";
        public static readonly string IsActiveHoursEnabledName = "IsActiveHoursEnabled";

        /// <summary>
        /// Action arguments appended to the notification button's command line and matched by
        /// perfomNotificationAction; they must stay compile-time constants to serve as case labels.
        /// </summary>
        private const string LearnMoreNotifArg = "--learnMore";
        private const string LearnMoreBonusNotifArg = "--learnMoreBonus";
        private const string RenewNotifArg = "--renew";
        private const string EnableNotifArg = "--enable";

        /// <summary>
        /// Set on every process call: it starts at now plus the heartbeat interval and is then
        /// moved by the scheduling, working-hours and daily-reshow rules in process.
        /// </summary>
        public static DateTime? NextDateToShow { get; protected set; }

        /// <summary>
        /// Resets to the defaults first, then overrides them only if the key exists, active hours
        /// are not disabled, and both start and end are present as integer (DWORD) values; a
        /// missing IsActiveHoursEnabled value counts as enabled.
        /// </summary>
        public static void getStartWorkingHoursFromReg()
        {
            _startActiveHours = _startActiveHoursDefault;
            _endActiveHours = _endActiveHoursDefault;

            using (var key = Registry.LocalMachine.OpenSubKey(WinUpdateUXSettingsRegPath))
            {
                if (key != null)
                {
                    var isEnabled = (key.GetValue(IsActiveHoursEnabledName) as int? ?? 1) == 1;
                    var startValue = key.GetValue(ActiveHoursStartName) as int?;
                    var endValue = key.GetValue(ActiveHoursEndName) as int?;

                    if (isEnabled && startValue != null && endValue != null)
                    {
                        // Registry values are whole hours, so 9 and 18 give a window from 09:00 to
                        // 18:00 local time.
                        _startActiveHours = TimeSpan.FromHours(startValue.Value);
                        _endActiveHours = TimeSpan.FromHours(endValue.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns, in UTC, the active-hours start on the local calendar day that contains utc; the
        /// conversion goes through local time so the window follows the local clock.
        /// </summary>
        protected static DateTime startWorkingHours(DateTime utc)
        {
            if (_startActiveHours == TimeSpan.Zero && _endActiveHours == TimeSpan.Zero)
            {
                getStartWorkingHoursFromReg();
            }

            var lt = utc.ToLocalTime();
            lt = lt.Date + _startActiveHours;
            return lt.ToUniversalTime();
        }

        /// <summary>
        /// Same as startWorkingHours but for the end; the end falls on the same local date, so when
        /// active hours wrap past midnight it is earlier than the start.
        /// </summary>
        protected static DateTime endWorkingHours(DateTime utc)
        {
            if (_startActiveHours == TimeSpan.Zero && _endActiveHours == TimeSpan.Zero)
            {
                getStartWorkingHoursFromReg();
            }

            var lt = utc.ToLocalTime();
            lt = lt.Date + _endActiveHours;
            return lt.ToUniversalTime();
        }

        /// <summary>
        /// Moves a UTC time into active hours: null gives default(DateTime), a time inside the
        /// window comes back unchanged, any other time gives the next window start. With the 8 to
        /// 22 defaults, local 06:00 maps to 08:00 the same day and local 23:00 maps to 08:00 the
        /// next day, both returned in UTC.
        /// </summary>
        public static DateTime getTimePointInWorkingHours(DateTime? utc)
        {
            if (!utc.HasValue)
            {
                return default(DateTime);
            }
            DateTime utcValue = utc.GetValueOrDefault();

            DateTime start = startWorkingHours(utcValue);
            DateTime end = endWorkingHours(utcValue);

            if (start < end)
            {
                if (utcValue < start)
                {
                    return start;
                }
                else if (end < utcValue)
                {
                    return startWorkingHours(utcValue.AddDays(1));
                }
                else
                {
                    return utcValue;
                }
            }
            else
            {
                // Window wraps past midnight (start not before end, e.g. 22 to 6): times between
                // today's end and today's start are outside and move to today's start; all others
                // count as inside.
                if (end <= utcValue && utcValue <= start)
                {
                    return start;
                }
                else
                {
                    return utcValue;
                }
            }
        }

        /// <summary>
        /// Formats a day count through Pluralize: under 7 as days, exact multiples of 7 as weeks,
        /// otherwise weeks plus the leftover days by recursion, so 10 gives the weeks text for 1
        /// followed by the days text for 3; negative counts give an empty string.
        /// </summary>
        public static string getDaysText(int countDays)
        {
            if (countDays < 0)
            {
                return "";
            }
            else if (countDays < 7)
            {
                return Pluralize.Format("days", countDays);
            }
            else if (countDays % 7 == 0)
            {
                return Pluralize.Format("weeks", countDays / 7);
            }
            else
            {
                return Pluralize.Format("weeks", countDays / 7) + " " + getDaysText(countDays % 7);
            }
        }

        /// <summary>
        /// Runs one notification check. renewFailed only matters for auto-renewable licenses; an
        /// auto-renewable license without a failed renewal produces no notification. Licenses for a
        /// Parallels Desktop VM, trials, and licenses lacking either date return early, leaving
        /// NextDateToShow at now plus heartBeatInterval.
        /// </summary>
        public static void process(bool renewFailed, TimeSpan heartBeatInterval)
        {
            var utcNow = DateTime.UtcNow;

            NextDateToShow = utcNow + heartBeatInterval;

            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
            {
                return;
            }

            if (LicenseManager.License.IsTrial())
            {
                return;
            }

            var periodEnd = LicenseManager.License.GetMainPeriodEndDate();
            var expireDate = LicenseManager.License.GetExpirationDate();
            if (periodEnd == null || expireDate == null)
            {
                return;
            }

            // These defaults mean no notification; each branch below overwrites only what it
            // needs, so a branch that sets just nextShowDate only schedules a later check.
            var notificationType = LicenseNotificationType.DoNotShow;
            DateTime? nextShowDate = null;
            bool reshowOnNextDay = false;
            var notifText = "";
            var buttonTitle = Properties.Strings.license_renew;
            var arg = RenewNotifArg;

            // Failed auto-renewal: before periodEnd nothing is shown and a check is scheduled at
            // periodEnd; from periodEnd until 7 days past expiration a daily-repeating notice is
            // shown, with a new type at expiration; after that the referral notice is shown once.
            if (LicenseManager.License.isAutoRenewable() && renewFailed)
            {
                if (utcNow < periodEnd.Value)
                {
                    nextShowDate = periodEnd;
                }
                else if (periodEnd.Value <= utcNow && utcNow < expireDate.Value)
                {
                    notificationType = LicenseNotificationType.AutoRenewalFailedGracePeriodActive;
                    notifText = Properties.Strings.notifRenewSoon;
                    reshowOnNextDay = true;
                    nextShowDate = expireDate.Value.AddDays(7);
                }
                else if (expireDate.Value <= utcNow && utcNow < expireDate.Value.AddDays(7))
                {
                    notificationType = LicenseNotificationType.AutoRenewalFailedGracePeriodExpired;
                    notifText = Properties.Strings.notifRenewExpired;
                    reshowOnNextDay = true;
                    nextShowDate = expireDate.Value.AddDays(7);
                }
                else if (utcNow > expireDate.Value.AddDays(7) && LicenseManager.License.IsReferralProgramAvailable(false) && !LicenseManager.Prefs.EndOfGraceNotificationSent)
                {
                    Logging.PTLog("Auto-renewable Subscription expired. Notification shown to user for referrals");
                    notificationType = LicenseNotificationType.ReferralGraceTrialPeriodExpired;
                    notifText = Properties.Strings.notifReferralDesc;
                    buttonTitle = Properties.Strings.learnMore;
                    arg = LearnMoreNotifArg;

                    // Marks the referral notice as sent, so this branch is not taken on later
                    // calls.
                    LicenseManager.Prefs.EndOfGraceNotificationSent = true;
                }
            }
            else if (!LicenseManager.License.isAutoRenewable())
            {
                // Not auto-renewable: warnings start 14 days before periodEnd, with thresholds at
                // 14, 3 and 1 days. Each branch schedules the next threshold, where the type
                // changes and the warning counts as new.
                if (utcNow < (periodEnd.Value - TimeSpan.FromDays(14)))
                {
                    nextShowDate = periodEnd.Value - TimeSpan.FromDays(14);
                }
                else if ((periodEnd.Value - TimeSpan.FromDays(14)) <= utcNow && utcNow < periodEnd.Value)
                {
                    // Example: with periodEnd 10 days ahead this gives AutoRenewalOffNotice14d, a
                    // next check at periodEnd minus 3 days, and text built from getDaysText(10).
                    if (utcNow < periodEnd.Value - TimeSpan.FromDays(3))
                    {
                        notificationType = LicenseNotificationType.AutoRenewalOffNotice14d;
                        nextShowDate = periodEnd.Value - TimeSpan.FromDays(3);
                    }
                    else if (utcNow < periodEnd.Value - TimeSpan.FromDays(1))
                    {
                        notificationType = LicenseNotificationType.AutoRenewalOffNotice3d;
                        nextShowDate = periodEnd.Value - TimeSpan.FromDays(1);
                    }
                    else
                    {
                        notificationType = LicenseNotificationType.AutoRenewalOffNotice1d;
                        nextShowDate = periodEnd.Value;
                    }
                    // Days are counted between UTC calendar dates, not as exact 24-hour spans.
                    notifText = string.Format(Properties.Strings.notifLicenseExpireSoon, getDaysText((periodEnd.Value.Date - utcNow.Date).Days));
                    buttonTitle = Properties.Strings.license_enable;
                    arg = EnableNotifArg;
                }
                else if (periodEnd.Value <= utcNow && utcNow < expireDate.Value)
                {
                    // From periodEnd until 7 days past expiration the notice repeats daily; the
                    // type changes at expiration, so it is shown again as new then.
                    notificationType = LicenseNotificationType.AutoRenewalOffGracePeriodActive;
                    notifText = Properties.Strings.notifLicenseExpired;
                    nextShowDate = expireDate.Value.AddDays(7);
                    reshowOnNextDay = true;
                }
                else if (expireDate.Value <= utcNow && utcNow <= expireDate.Value.AddDays(7))
                {
                    notificationType = LicenseNotificationType.AutoRenewalOffGracePeriodExpired;
                    notifText = Properties.Strings.notifLicenseExpired;
                    nextShowDate = expireDate.Value.AddDays(7);
                    reshowOnNextDay = true;
                }
                else if (utcNow > expireDate.Value.AddDays(7) && LicenseManager.License.IsReferralProgramAvailable(false) && !LicenseManager.Prefs.EndOfGraceNotificationSent)
                {
                    Logging.PTLogExt("Non-renewable Subscription expired. Notification shown to user for referrals");
                    notificationType = LicenseNotificationType.ReferralGraceTrialPeriodExpired;
                    notifText = Properties.Strings.notifReferralDesc;
                    buttonTitle = Properties.Strings.learnMore;
                    arg = LearnMoreNotifArg;

                    LicenseManager.Prefs.EndOfGraceNotificationSent = true;
                }
            }

            // The scheduled date only ever pulls NextDateToShow earlier, never later.
            if (nextShowDate.HasValue && nextShowDate.Value < NextDateToShow)
            {
                NextDateToShow = nextShowDate.Value;
            }

            // Clearing the stored type and date means any later notification, even one of the type
            // shown before, is treated as new.
            if (notificationType == LicenseNotificationType.DoNotShow)
            { // no need for notification
                LicenseManager.Prefs.ShownNotificationType = notificationType;
                LicenseManager.Prefs.ShownNotificationDate = DateTime.MinValue;

                return;
            }

            // Same type as last shown: one-shot types stop here. Daily types stop if already shown
            // on this UTC date and, unless a check is already due today, schedule the next one at
            // the start of tomorrow's active hours.
            if (notificationType == LicenseManager.Prefs.ShownNotificationType)
            {
                if (!reshowOnNextDay)
                {
                    return;
                }
                else if (LicenseManager.Prefs.ShownNotificationDate != null && LicenseManager.Prefs.ShownNotificationDate.Value.Date == utcNow.Date)
                {
                    if (NextDateToShow.Value.Date != utcNow.Date)
                    {
                        // UTC midnight tomorrow, shifted to a window start if it falls outside
                        // active hours.
                        NextDateToShow = getTimePointInWorkingHours(utcNow.Date + TimeSpan.FromDays(1));
                    }
                    return;
                }
            }

            // Outside active hours nothing is shown or recorded; the next check is set to the next
            // window start instead.
            DateTime checkDate = getTimePointInWorkingHours(utcNow);
            if (checkDate != utcNow)
            {
                NextDateToShow = checkDate;
                return;
            }

            // The referral notice gets no title; all other types use the license-expiration title.
            showNotification(notifText, buttonTitle, arg, notificationType != LicenseNotificationType.ReferralGraceTrialPeriodExpired ? Properties.Strings.notifLicenseExpirationTitle : null);

            // Daily notices need a check within a day, so a next date later than tomorrow is
            // pulled in to 24 hours from now.
            if (reshowOnNextDay && NextDateToShow.Value.Date > utcNow.Date + TimeSpan.FromDays(1))
            {
                NextDateToShow = utcNow + TimeSpan.FromDays(1);
            }

            // Recorded only after showing, so the same-type checks above compare against a
            // notification the user was actually shown.
            LicenseManager.Prefs.ShownNotificationType = notificationType;
            LicenseManager.Prefs.ShownNotificationDate = utcNow;
        }

        /// <summary>
        /// These two show the referral or bonus notice directly, bypassing the scheduling and
        /// stored state used by process.
        /// </summary>
        public static void sendTrialOverReferralNotification()
        {
            showNotification(Properties.Strings.notifReferralDesc, Properties.Strings.learnMore, LearnMoreNotifArg);
        }

        public static void sendNewBonusNotification()
        {
            showNotification(Properties.Strings.newBonusNotifText, Properties.Strings.learnMore, LearnMoreBonusNotifArg);
        }

        /// <summary>
        /// Runs the action named by a notification button argument; unknown strings do nothing.
        /// Renew opens the buy link through Process.Start; enable launches the renew URL through
        /// LicenseManager and shows its message in a modal box on failure; the learn-more actions
        /// open windows through Utils.execInDispatcher.
        /// </summary>
        public static void perfomNotificationAction(string action)
        {
            switch (action)
            {
                case RenewNotifArg:
                    {
                        var url = Links.getBuyLink();
                        Process.Start(url);
                        Logging.PTLogExt("Link: {0}", url);
                        break;
                    }
                case EnableNotifArg:
                    {
                        var result = LicenseManager.launchRenewUrl();
                        if (result.IsFailed())
                        {
                            Utils.execInDispatcher(() =>
                            {
                                MsgBox.showModal(result.Message, "", MsgBoxButton.OK, MsgBoxImage.None, "", null, null);
                            });
                        }
                        break;
                    }
                case LearnMoreNotifArg:
                    {
                        Utils.execInDispatcher(() =>
                        {
                            ShareReferralWindow.show(ReferralShownFrom.Notification);
                        });

                        // Logs that the referral window was opened from a notification.
                        CEP.log("ReferralWindowShown", new CEPDictionary { { "Source", ReferralShownFrom.Notification.ToString() } });
                        break;
                    }
                case LearnMoreBonusNotifArg:
                    {
                        Utils.execInDispatcher(ToolboxApplication.LicenseHandler.showAboutWindow);
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds and shows a toast with the app caption and icon. The button action runs the entry
        /// assembly's file name with '--notification-license' followed by actionArg. title is
        /// assigned as given, so it may be null.
        /// </summary>
        public static void showNotification(string text, string buttonTitle, string actionArg, string title = null)
        {
            var notification = new Notification(Properties.Strings.tbCaption, "pack://application:,,,/Images/appIcon.ico");
            notification.AppID = ShellApi.GetCurrentAppID(Properties.Strings.tbCaption);
            // The pack URI icon is written to a cache through saveIconCache, and the returned path
            // is used as the logo.
            notification.LogoImagePath = notification.saveIconCache("pack://application:,,,/Images/appIcon.ico");
            notification.InformativeText = text;
            notification.Title = title;
            notification.ActionButtonTitle = buttonTitle;
            notification.ButtonAction = new ExecuteAction(System.IO.Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location), "--notification-license " + actionArg);
            notification.show();
        }
    }
}
