/*
 * Decides whether to show a license expiration notice as a desktop notification, and when the
 * caller should check again. Process reads the license's main period end date and its expiration
 * date, then picks a stage from the enum based on auto-renewal and renewal failure. It also sets
 * nextDateToShow as the next polling time. Each shown stage is recorded in LicenseManager.Prefs,
 * so a repeat is either dropped or limited to once per day. Display is also delayed until the
 * machine's active hours, which are read lazily from the Windows Update settings registry key.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

using ToolboxCommon;
using ToolboxCommon.License;
using ToolboxCommon.Notifications;
using ToolboxCommon.Properties;

namespace ToolboxCommon.LicenseViews
{
    public class LicenseNotifications
    {
        /// <summary>
        /// DoNotShow is the reset state. The other values name the stage of the license lifecycle
        /// that triggered a notice, and they are stored in Prefs to detect repeats.
        /// </summary>
        public enum NotificationType { 
            DoNotShow, 
            AutoRenewalFailedGracePeriodActive,
            AutoRenewalFailedGracePeriodExpired,
            AutoRenewalOffNotice1d,
            AutoRenewalOffNotice3d,
            AutoRenewalOffNotice14d,
            AutoRenewalOffGracePeriodActive,
            AutoRenewalOffGracePeriodExpired
        }

        /// <summary>
        /// These fallback active hours are used when the registry key or its values are absent, or
        /// when active hours are switched off: 08:00 to 22:00 local time.
        /// </summary>
        protected static readonly TimeSpan _startActiveHoursDefault = TimeSpan.FromHours(8);
        protected static readonly TimeSpan _endActiveHoursDefault = TimeSpan.FromHours(22);

        /// <summary>
        /// Both fields start at zero, and the working-hours helpers treat zero in both as "not
        /// loaded yet".
        /// </summary>
        protected static TimeSpan _startActiveHours;
        protected static TimeSpan _endActiveHours;

        public static readonly string WinUpdateUXSettingsRegPath = @"SOFTWARE\Microsoft\WindowsUpdate\UX\Settings";
        public static readonly string ActiveHoursStartName = "ActiveHoursStart";
        public static readonly string ActiveHoursEndName = "ActiveHoursEnd";
        public static readonly string IsActiveHoursEnabledName = "IsActiveHoursEnabled";


        /// <summary>
        /// This is the UTC time at which the caller should run Process again. Each run sets it and
        /// may only pull it earlier, or move it to a later working-hours start.
        /// </summary>
        public static DateTime? nextDateToShow { get; protected set; }

        ////////////////////////////////////////////////////////////////////////////////////

        public static void getStartWorkingHoursFromReg()
        {
            // The defaults are applied first, so any path that fails to read valid registry values
            // leaves the default hours in place.
            _startActiveHours = _startActiveHoursDefault;
            _endActiveHours = _endActiveHoursDefault;

            using (var keyUX = Registry.LocalMachine.OpenSubKey(WinUpdateUXSettingsRegPath))
            {
                if (keyUX != null)
                {
                    // A DWORD value reads back as int, so any other value type becomes null. A
                    // missing enable flag counts as enabled.
                    var hoursEnabled = keyUX.GetValue(IsActiveHoursEnabledName) as int?;  // 1 or 0
                    bool value1 = !hoursEnabled.HasValue || hoursEnabled.Value == 1;

                    var hoursStart = keyUX.GetValue(ActiveHoursStartName) as int?;
                    var hoursEnd = keyUX.GetValue(ActiveHoursEndName) as int?;
                    if
                    (
                        value1
                        &&
                        hoursStart.HasValue
                        &&
                        hoursEnd.HasValue
                    )
                    {
                        _startActiveHours = TimeSpan.FromHours(hoursStart.Value);
                        _endActiveHours = TimeSpan.FromHours(hoursEnd.Value);
                    }
                }
            }
        }

        protected static DateTime startWorkingHours(DateTime utc)
        {
            // The registry is read lazily the first time either boundary is needed.
            if(_startActiveHours == TimeSpan.Zero && _endActiveHours == TimeSpan.Zero)
            {
                getStartWorkingHoursFromReg();
            }

            // The UTC time is turned into the local calendar day plus the active-hour offset, then
            // converted back to UTC. With hours 8 to 22, a UTC instant on a local Monday gives
            // Monday 08:00 local, expressed in UTC.
            var d = utc.ToLocalTime();
            var d2 = d.Date + _startActiveHours;
            var r = d2.ToUniversalTime();
            return r;
        }

        protected static DateTime endWorkingHours(DateTime utc)
        {
            if (_startActiveHours == TimeSpan.Zero && _endActiveHours == TimeSpan.Zero)
            {
                getStartWorkingHoursFromReg();
            }

            var d = utc.ToLocalTime();
            var d2 = d.Date + _endActiveHours;
            var r = d2.ToUniversalTime();
            return r;
        }

        public static DateTime getTimePointInWorkingHours(DateTime? utc)
        {
            if(!utc.HasValue)
            {
                // Null input gives DateTime.MinValue instead of a time point.
                return default(DateTime);
            }

            var d = utc ?? new DateTime();

            var startTime1 = startWorkingHours(d);
            var endTime1 = endWorkingHours(d);

            // Start before end means a same-day window. With 8 to 22, 06:00 returns today's 08:00,
            // 23:00 returns tomorrow's 08:00, and 12:00 is returned unchanged.
            if (startTime1 < endTime1)
            {
                if (d < startTime1)
                {
                    return startTime1; // too early
                }
                else if (endTime1 < d)
                {
                    return startWorkingHours(d.AddDays(1.0));  // too late; move to next day
                }
                else
                {
                    return d; // in range
                }
            }
            else
            {
                // Otherwise the window wraps past midnight, for example 22 to 6. Times before the
                // end or after the start are inside the window, and anything else waits for
                // today's start.
                if (d < endTime1 || startTime1 < d)
                {
                    return d; // in range
                }
                else
                {
                    return startTime1;
                }
            }
        }

        public static string getDaysText(int countDays)
        {
            // Negative counts give an empty string, which also ends the recursion below.
            if(countDays < 0)
            {
                return "";
            }
            else if(countDays == 0 || countDays == 1)
            {
                return Strings.day;
            }
            else if(countDays < 7)
            {
                return string.Format(Strings.days, countDays);
            }
            else if (countDays == 7)
            {
                return Strings.week;
            }
            else if (countDays % 7 == 0)
            {
                return string.Format(Strings.weeks, countDays / 7);
            }
            else
            {
                // A count that is not a whole number of weeks is split into weeks plus the
                // remaining days. For example, 10 gives the weeks text for 1 followed by the days
                // text for 3, and 8 gives 1 week plus the single-day text.
                return string.Format(Strings.weeks, countDays / 7) + " " + getDaysText(countDays % 7);
            }
        }

        public static void Process(bool renewFailed, TimeSpan heartBeatInterval)
        {
            var now = DateTime.UtcNow;
            // The default next poll is one heartbeat away. The early returns below keep this
            // value, so the caller always gets a time to come back.
            nextDateToShow = now + heartBeatInterval;
            if (LicenseManager.License.IsLicenseFromPD()) return;
            if (LicenseManager.License.IsTrial()) return;

            var currentLicensePeriodEnds = LicenseManager.License.GetMainPeriodEndDate();
            var currentLicenseExpires = LicenseManager.License.GetExpirationDate();

            if (!(currentLicensePeriodEnds.HasValue && currentLicenseExpires.HasValue)) return;

            var notification = NotificationType.DoNotShow;
            DateTime? nextCheck = null;
            bool showNotificationOnlyOncePerDay = false;

            string body = "";
            string actionButtonTitle = Strings.license_renew;
            Notification.ClickedEventHandler clicked = renewlicense_Clicked;
            // An auto-renewable license whose renewal did not fail matches neither branch and
            // stays DoNotShow.
            if (LicenseManager.License.isAutoRenewable() && renewFailed)
            {
                // Before the period end there is nothing to say yet, so the next check is set for
                // the moment the period ends.
                if (now < currentLicensePeriodEnds.Value)
                {
                    nextCheck = currentLicensePeriodEnds;
                }
                else if (
                    currentLicensePeriodEnds.Value <= now
                    && now < currentLicenseExpires.Value
                    )
                {
                    notification = NotificationType.AutoRenewalFailedGracePeriodActive;
                    body = Strings.notifRenewSoon;
                    showNotificationOnlyOncePerDay = true;
                    var temp = currentLicenseExpires.Value;
                    nextCheck = temp.AddDays(7);
                }
                else if (currentLicenseExpires.Value <= now)
                {
                    // The failed-renewal notice keeps appearing only for the first 7 days after
                    // expiration. After that, no notice is shown and no earlier check is
                    // scheduled.
                    if (now < currentLicenseExpires.Value.AddDays(7))
                    {
                        notification = NotificationType.AutoRenewalFailedGracePeriodExpired;
                        body = Strings.notifRenewExpired;
                        showNotificationOnlyOncePerDay = true;
                        var temp = currentLicenseExpires.Value;
                        nextCheck = temp.AddDays(7);
                    }
                }
            }
            else if (!LicenseManager.License.isAutoRenewable())
            {
                // Without auto-renewal, reminders start 14 days before the period end. Until then,
                // the only action is to schedule a check for that moment.
                if (now < currentLicensePeriodEnds.Value - TimeSpan.FromDays(14))
                {
                    nextCheck = currentLicensePeriodEnds.Value - TimeSpan.FromDays(14);
                }
                else if (
                    currentLicensePeriodEnds.Value - TimeSpan.FromDays(14) <= now
                    && now < currentLicensePeriodEnds.Value
                    )
                {
                    // There are three notice stages: 14 to 3 days out, 3 to 1 day out, and the
                    // last day. Each stage schedules the next check at its boundary, so every
                    // stage gets its own notice.
                    if (now < currentLicensePeriodEnds.Value - TimeSpan.FromDays(3))
                    {
                        notification = NotificationType.AutoRenewalOffNotice14d;
                        nextCheck = currentLicensePeriodEnds.Value - TimeSpan.FromDays(3);
                    }
                    else if (
                        now < currentLicensePeriodEnds.Value - TimeSpan.FromDays(1)
                        )
                    {
                        notification = NotificationType.AutoRenewalOffNotice3d;
                        nextCheck = currentLicensePeriodEnds.Value - TimeSpan.FromDays(1);
                    }
                    else
                    {
                        notification = NotificationType.AutoRenewalOffNotice1d;
                        nextCheck = currentLicensePeriodEnds;
                    }

                    // The day count comes from the UTC calendar dates. For example, a period
                    // ending on the 20th seen on the 10th gives 10, which is worded as 1 week and
                    // 3 days.
                    body = $"{string.Format(Strings.notifLicenseExpireSoon, getDaysText(currentLicensePeriodEnds.Value.Date.Subtract(now.Date).Days))}";
                    actionButtonTitle = Strings.license_enable;
                    clicked = enablelicense_Clicked;
                }
                else if (
                    currentLicensePeriodEnds.Value <= now
                    && now < currentLicenseExpires.Value
                    )
                {
                    notification = NotificationType.AutoRenewalOffGracePeriodActive;
                    body = Strings.notifLicenseExpired;
                    var temp = currentLicenseExpires.Value;
                    nextCheck = temp.AddDays(7);
                    showNotificationOnlyOncePerDay = true;
                }
                else if (currentLicenseExpires.Value <= now)
                {
                    if(now <= currentLicenseExpires.Value.AddDays(7))
                    {
                        notification = NotificationType.AutoRenewalOffGracePeriodExpired;
                        body = Strings.notifLicenseExpired;
                        var temp = currentLicenseExpires.Value;
                        nextCheck = temp.AddDays(7);
                        showNotificationOnlyOncePerDay = true;
                    }
                }
            }

            // make sure we'll call this function again
            if (nextCheck.HasValue)
            {
                // A stage boundary can only make the next poll earlier than the heartbeat default.
                if (nextCheck.Value < nextDateToShow)
                {
                    nextDateToShow = nextCheck.Value; 
                }
            }

            if(notification == NotificationType.DoNotShow)
            {
                // Clearing the stored stage lets the same stage show again later, for example
                // after a renewal is followed by a new lapse.
                LicenseManager.Prefs.ShownNotificationType = notification;
                LicenseManager.Prefs.ShownNotificationDate = DateTime.MinValue;
                return;
            }

            // decline duplicated notifications which were already shown today

            if (notification == LicenseManager.Prefs.ShownNotificationType)
            {
                if(!showNotificationOnlyOncePerDay)
                {
                    return;
                }

                if (LicenseManager.Prefs.ShownNotificationDate != null)
                {
                    if(LicenseManager.Prefs.ShownNotificationDate.Value.Date == now.Date)
                    {
                        if( nextDateToShow.Value.Date != now.Date )
                        {
                            // Once today's notice is done, the next poll is moved to the start of
                            // tomorrow's working hours. For example, with hours 8 to 22, midnight
                            // UTC tomorrow becomes 08:00 local on that day.
                            nextDateToShow = getTimePointInWorkingHours( now.Date + TimeSpan.FromDays(1.0) );
                        }
                        return;
                    }
                }
            }

            // postpone out of working hours

            var someTimeToShow = getTimePointInWorkingHours(now);
            // If now is outside active hours, the notice is deferred to the next window start
            // without being recorded. A later Process call then shows it.
            if(someTimeToShow != now)
            {
                nextDateToShow = someTimeToShow;
                return ;
            }


            // Invoke runs synchronously on the UI thread, so the notification exists before the
            // stage is recorded below.
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    Notification notification1 = new Notification();
                    notification1.LogoImagePath = "pack://application:,,,/Images/appIcon.ico";
                    notification1.AppName = Strings.tbCaption;
                    notification1.InformativeText = body;
                    notification1.Title = Strings.notifLicenseExpirationTitle;
                    notification1.ActionButtonTitle = actionButtonTitle;
                    notification1.Clicked += clicked;
                    notification1.Show();
                }),
                System.Windows.Threading.DispatcherPriority.Normal
            );

            // limit the next polling to one day at most
            if (showNotificationOnlyOncePerDay)
            {
                // A daily notice must come back within a day, even if the next stage boundary is
                // weeks away.
                if (nextDateToShow.Value.Date > (now + TimeSpan.FromDays(1.0)).Date)
                {
                    nextDateToShow = now + TimeSpan.FromDays(1.0);
                }
            }

            // The shown stage and time are recorded for the duplicate check on later runs.
            LicenseManager.Prefs.ShownNotificationType = notification;
            LicenseManager.Prefs.ShownNotificationDate = now;
        }

        public static void renewlicense_Clicked(object sender, ClickType clickType)
        {
            switch (clickType)
            {
                case ClickType.ActionButton:
                    // Only the action button opens the purchase link; other click types are
                    // ignored.
                    System.Diagnostics.Process.Start(Links.GetBuyLink());
                    Logging.PTLogExt("Link: {0}", Links.GetBuyLink());
                    break;
            }
        }

        public static void enablelicense_Clicked(object sender, ClickType clickType)
        {
            switch (clickType)
            {
                case ClickType.ActionButton:
                    // A non-null result from launchRenewUrl carries a Message, which is shown to
                    // the user. A null result is only logged.
                    var result = LicenseViewManager.launchRenewUrl();
                    try
                    {
                        if (result != null)
                        {
                            MessageBox.Show(result.Message);
                        }
                        else
                        {
                            Logging.PTLogExt("Launched LicenseViewManager.launchRenewUrl()");
                        }
                    }
                    finally
                    {
                        ((IDisposable)result)?.Dispose();
                    }
                    break;
            }
        }
    }
}
