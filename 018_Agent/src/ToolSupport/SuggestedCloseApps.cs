/*
 * Suggests the CloseApps tool when too many applications are open. The periodic check counts
 * distinct processes that own a visible window with a non-empty rectangle. It shows the dialog
 * when that count exceeds MaxAppsCount, which is DetectAppsCount when it is positive and 10
 * otherwise. Accepting the dialog clears the tool's FirstLaunch flag.
 */
using Agent.Properties;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using ToolboxCommon;

namespace Agent.ToolSupport
{
	internal class CloseAppsSuggestionData : SuggestedToolData
	{
		internal override string ItemId => "CloseApps";
		internal override string DlgTitle => Strings.adCloseAppsTitle;
		internal override string DlgText => Strings.adCloseAppsText;
		internal override string DlgImgResource => "pack://application:,,,/ObvitorToolbox;component/Images/adCloseApps.png";
		internal override TimeSpan TrialDelayInterval => TimeSpan.FromDays(9);
	}

	internal class SuggestedCloseApps : SuggestedToolWithPeriodicalCheck<SuggestedCloseApps.Preferences>
	{
		const int MAX_APPLICATIONS_COUNT = 10;
		const int CHECK_INTERVAL_MINUTES = 60;

		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool EnumDesktopWindows(IntPtr hDesktop, EnumDelegate lpEnumCallbackFunction, IntPtr lParam);

		public delegate bool EnumDelegate(IntPtr hWnd, int lParam);

		internal SuggestedCloseApps() : base(new CloseAppsSuggestionData())
		{
		}

		/// <summary>
		/// The callback returns true so enumeration continues over every top-level window. Passing
		/// IntPtr.Zero as hDesktop enumerates the current desktop. For example, three windows from
		/// one process count as 1.
		/// </summary>
		int getApplicationsCount()
		{
			List<int> processes = new List<int>();

			EnumDelegate callback = delegate (IntPtr hwnd, int lp)
			{
				CloseApps.AppWindow wnd = new CloseApps.AppWindow(hwnd);
				if (wnd.IsVisible)
				{
					var rect = wnd.WindowRect;
					if (!rect.isEmpty() && !processes.Contains(wnd.ProcessId))
					{
						processes.Add(wnd.ProcessId);
					}
				}
				return true;
			};

			EnumDesktopWindows(IntPtr.Zero, callback, IntPtr.Zero);
			return processes.Count;
		}

		protected override bool checkAndShowDialog()
		{
			// If the base check fails, nothing is counted. Otherwise true is returned whether or
			// not the dialog was shown.
			if (!base.checkAndShowDialog())
			{
				return false;
			}

			// Example: with DetectAppsCount 0 the limit is 10, so 11 distinct processes show the
			// dialog and 10 do not.
			if (getApplicationsCount() > Prefs.MaxAppsCount)
			{
				showDialog();
			}

			return true;
		}
		
		internal override void onDialogClosed(SuggestionDialog.CloseReasons closeReason, bool isDoNotSuggestChecked)
		{
			base.onDialogClosed(closeReason, isDoNotSuggestChecked);

			// This only runs when the user accepts and getItemToHighLight returns an item. The
			// flag is written raw and saved straight away.
			if (closeReason == SuggestionDialog.CloseReasons.Accept && getItemToHighLight() != null)
			{
				//Show firstLaunch properly
				var toolPreferences = new ToolboxCommon.ToolPreferences("CloseApps");
				toolPreferences.setValueRaw<bool>("FirstLaunch", false);
				toolPreferences.save();
			}
		}

		public class Preferences : SuggestedToolPreferencesWithPeriod
		{
			public Preferences(string itemName) : base(itemName)
			{
			}

			/// <summary>
			/// Read-only from code; a value of zero or below falls back to MAX_APPLICATIONS_COUNT.
			/// </summary>
			public static readonly DependencyProperty DetectAppsCountProp =
				DependencyProperty.Register(nameof(DetectAppsCount), typeof(int), typeof(Preferences));
			public int DetectAppsCount => (int)GetValue(DetectAppsCountProp);

			internal int MaxAppsCount
			{
				get
				{
					return DetectAppsCount > 0 ? DetectAppsCount : MAX_APPLICATIONS_COUNT;
				}
			}
			protected override int CheckDefaultIntervalMinutes => CHECK_INTERVAL_MINUTES;
		}
	}
}
