/*
 * Suggests the SleepTimer tool on a time trigger. It is checked every 60 minutes by default, a
 * "later" choice postpones it 30 days, and a 12-day trial delay applies.
 */
using System;
using Agent.Properties;

namespace Agent.ToolSupport
{
	internal class SleepTimerSuggestionData : SuggestedToolData
	{
		internal override string ItemId => "SleepTimer";
		internal override string DlgTitle => Strings.adSleepTimerTitle;
		internal override string DlgText => Strings.adSleepTimerText;
		internal override string DlgImgResource => "pack://application:,,,/ObvitorToolbox;component/Images/adSleepTimer.png";
		internal override TimeSpan LaterDelayInterval => TimeSpan.FromDays(30);
		internal override bool IsTimeTriggered => true;
		internal override TimeSpan TrialDelayInterval => TimeSpan.FromDays(12);
	}

	internal class SuggestedSleepTimer : SuggestedToolWithPeriodicalCheck<SuggestedSleepTimer.Preferences>
	{
		const int CHECK_INTERVAL_MINUTES = 60;

		internal SuggestedSleepTimer() : base(new SleepTimerSuggestionData())
		{
		}

		/// <summary>
		/// When the base update fails, the date is not checked.
		/// </summary>
		internal override bool updateState()
		{
			if (!base.updateState())
			{
				return false;
			}

			// The dialog is offered once NextDateToDetect has passed in UTC; validateAndShowDialog
			// decides whether it actually appears.
			if (NextDateToDetect < DateTime.UtcNow)
			{
				validateAndShowDialog();
			}

			return true;
		}

		public class Preferences : SuggestedToolPreferencesWithPeriod
		{
			public Preferences(string itemName) : base(itemName)
			{
			}
			protected override int CheckDefaultIntervalMinutes => CHECK_INTERVAL_MINUTES;
		}
	}
}
