/*
 * Polls whether the referral program is active and, when the answer differs from the saved
 * preference, stores it and refreshes the tray menu and banner. The static constructor runs setup
 * once. Setup picks the timer interval and hooks the account's referral-check event. That event
 * and updateState start the timer while a signed-in user has the program enabled, and stop it on
 * sign-out. Each tick saves the next check time, and nothing is hooked for a PD virtual machine
 * license.
 */
using System;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.License;
using Agent.Views;

namespace Agent.License
{
    static class ReferralProgram
    {
        static TimeSpan _сheckInterval = TimeSpan.FromDays(1);
        static TimeSpan INSTERVAL_INITITAL = TimeSpan.FromSeconds(11);
        static DispatcherTimer _timer = new DispatcherTimer() { Interval = _сheckInterval };
        static DateTime _nextCheckDate;

        static ReferralProgram()
        {
            setup();
        }

        static void setup()
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
                return;

            ToolboxCommon.License.Account.NeedUpdateReferralCheck += onNeedUpdateReferralCheck;

            int CheckReferralStatusIntervalSecs = LicenseManager.Prefs.CheckReferralStatusIntervalSecs;
            // A debug preference between 1 and 86399 seconds replaces the one-day interval; for
            // example, 60 makes the timer fire every minute and marks the next check as due now.
            if (CheckReferralStatusIntervalSecs > 0 && CheckReferralStatusIntervalSecs < _сheckInterval.TotalSeconds) // Use special preference for debug
            {
                _сheckInterval = _timer.Interval = TimeSpan.FromSeconds(CheckReferralStatusIntervalSecs);
                _nextCheckDate = DateTime.UtcNow;
                Logging.PTLog("Using referral status check interval {0} seconds", _сheckInterval);
            }
            else
            {
                // When the next check date has passed, the first tick waits only the short initial
                // delay; otherwise the full interval is used and the saved date is loaded.
                if (DateTime.UtcNow > _nextCheckDate)
                    _timer.Interval = INSTERVAL_INITITAL;
                else
                {
                    _timer.Interval = _сheckInterval;
                    _nextCheckDate =  LicenseManager.Prefs.CheckReferralStatusDate;
                }

                Logging.PTLog("Initial referral interval {0} seconds, next {1}", _timer.Interval, _nextCheckDate.ToString());
            }

            _timer.Tick += onTimerTick;
        }

        static void onNeedUpdateReferralCheck()
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
                return;

            Utils.execInDispatcher(updateState);
        }

        static void onTimerTick(object sender, EventArgs e)
        {
            // The short initial interval serves only the first tick; after it the timer switches
            // to the regular check interval.
            if (_timer.Interval == INSTERVAL_INITITAL)
            {
                _timer.Interval = _сheckInterval;
                Logging.PTLog("Set referral status check interval {0} seconds", _timer.Interval);
            }

            bool refProgramActive = LicenseManager.License.IsReferralProgramActive(true, false);
            if (refProgramActive != LicenseManager.Prefs.ReferralProgramEnabled) {
                LicenseManager.Prefs.ReferralProgramEnabled = refProgramActive;
                App.MainWnd.recreateTrayMenu();
                ViewsManager.showAppropriateBanner();
            }

            LicenseManager.Prefs.CheckReferralStatusDate = _nextCheckDate = DateTime.UtcNow + _сheckInterval;
        }

        internal static void updateState()
        {
            if (LicenseManager.Account.IsSignedIn())
            {
                // A signed-in user whose program preference is off leaves the timer as it is.
                if (LicenseManager.Prefs.ReferralProgramEnabled && !LicenseManager.License.IsLicenseForPDVirtualMachine())
                    _timer.Start();
            }
            else
                _timer.Stop();
        }
    }
}
