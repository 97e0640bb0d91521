/*
 * Shows a tool suggestion at a set point during a valid trial using a DispatcherTimer. The timer
 * is armed from NextDateToDetect at construction, on trial sign-in and whenever the system clock
 * changes. A license activation stops it for good by setting Prefs.IsDelayed.
 */
using System;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.License;
using Microsoft.Win32;

namespace Agent.ToolSupport
{
	internal abstract class TrialSuggestedTool<PrefsT> : SuggestedTool<PrefsT> where PrefsT : SuggestedToolPreferences
	{
		readonly DispatcherTimer _trialSuggestionTimer = new DispatcherTimer();
		SuggestedToolData _suggestedToolData;

		internal TrialSuggestedTool(SuggestedToolData data) : base(data)
		{
			_suggestedToolData = data;
			initializeTrialTimer();
			_trialSuggestionTimer.Tick += suggestionTimerTick;
			LicenseManager.License.TrialSignedIn += onTrialSignedIn;
			SystemEvents.TimeChanged += sysEventsTimeChanged;
		}

		protected virtual void onTrialSignedIn()
		{
			initializeTrialTimer();
		}

		protected override void onLicenseActivated()
		{
			base.onLicenseActivated();
			stopTrialTimer();
		}

		void sysEventsTimeChanged(object sender, EventArgs e)
		{
			// The timer stops at once so it cannot fire on the old clock. The interval is then
			// recomputed on the dispatcher from the new UtcNow.
			_trialSuggestionTimer.Stop();
			Utils.execInDispatcher(() =>
			{
				initializeTrialTimer();
			});
		}

		void initializeTrialTimer()
		{
			if(Prefs.IsDelayed || !LicenseManager.License.IsValidTrial())
			{
				return;
			}
			// A tool whose trial delay equals the default trial length gets no timer.
			if (_suggestedToolData.TrialDelayInterval == LicenseManager.DEFAULT_TRIAL_LENGTH)
			{
				return;
			}
			try
			{
				determineNextDate(_suggestedToolData);

				// If the date is still ahead, the timer waits for the remaining time. If it fell
				// earlier today, the dialog appears after five minutes. An earlier day does
				// nothing.
				if (NextDateToDetect > DateTime.UtcNow)
				{
					// set timer
					_trialSuggestionTimer.Stop();
					_trialSuggestionTimer.Interval = NextDateToDetect - DateTime.UtcNow;
					_trialSuggestionTimer.Start();
				}
				else if (NextDateToDetect.Date == DateTime.UtcNow.Date)
				{
					onTrialAction(TimeSpan.FromMinutes(5));
				}
			}
			catch (ArgumentOutOfRangeException)
			{ 
				Logging.LOG("Interval set exceeds possible limit. This scenario can happen if Calendar 25 days or > in future");
			}
			catch (Exception e)
			{
				Logging.LOG("Failed to initialize trial suggestion timer: " + e.Message);
			}
		}

		void suggestionTimerTick(object sender, EventArgs e)
		{
			// Stopping after the action makes each arming fire only once.
			onTrialAction();
			_trialSuggestionTimer?.Stop();
		}

		internal void stopTrialTimer()
		{
			// IsDelayed makes initializeTrialTimer return early from now on, so the timer is not
			// re-armed after sign-in or a clock change.
			Prefs.IsDelayed = true;
			_trialSuggestionTimer?.Stop();
		}

		internal virtual bool onTrialAction(TimeSpan? delay = null)
		{
			// Only on the exact UTC day of NextDateToDetect; the caller gets false otherwise or
			// when the tool has already been executed.
			if (!LicenseManager.License.IsValidTrial() || DateTime.UtcNow.Date != NextDateToDetect.Date)
			{
				return false;
			}

			if (App.CommonPrefs.getExecutedToolsSet().Contains(ToolData.ItemId))
			{
				return false;
			}

			if (delay != null)
			{
				showDialogWithDelay(delay.Value);
			}
			else
			{
				showDialog();
			}
			return true;
		}
	}
}
