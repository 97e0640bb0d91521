/*
 * Schedules a reminder to run the CleanDrive tool and, when it fires, shows it only for drives
 * that need attention. start calls checkIfNeedToRemindAboutCleanDrive, which picks the reminder
 * date, builds the NotificationScheduler and lets showCleanReminder configure and start it. When
 * the scheduler's time comes, a CalculateCleanAllLogic run sums each drive's sizes in
 * CleanLogic_AllCompleted. That method then either shows the notification for the fullest drive or
 * pushes the date forward. notifCleanReminder and firstCleanLaunch are the state shared between
 * these steps.
 */
using System;
using Agent.Properties;
using CleanDriveCommon;
using ToolboxCommon;
using ToolboxCommon.Notifications;
using System.Collections.Generic;
using System.Linq;

namespace Agent.ToolSupport
{
	internal class CleanDriveReminderLogic : ToolActionsPerformer
	{
		CalculateCleanAllLogic cleanLogic;
		NotificationScheduler notifCleanReminder;
		/// <summary>
		/// Set only when no CleanDrive launch date was recorded; it makes every drive with data
		/// eligible, whatever its free space.
		/// </summary>
		bool firstCleanLaunch = false;

		internal override void start()
		{
			base.start();
			checkIfNeedToRemindAboutCleanDrive();
		}

		internal override void stop()
		{
			// The null check is needed because the scheduler is never created when reminders are
			// turned off in the preferences.
			switchOffCleanReminder();
			base.stop();
		}

		internal void checkIfNeedToRemindAboutCleanDrive()
		{
			var commonPrefs = new CommonPreferences();
			if (!commonPrefs.RemindToCleanDrive)
			{
				return;
			}

			var toolPrefs = new ToolPreferences("CleanDrive");
			// DateTime.MinValue marks a launch date that was never stored: this first run records
			// now and places the first reminder delayAfterFirstLaunchDays ahead. Later runs use a
			// delayAfterCleanMnths-month delay instead. In both branches a stored reminder date is
			// kept.
			if (toolPrefs.LastLaunchDate == DateTime.MinValue)
			{
				firstCleanLaunch = true;
				toolPrefs.LastLaunchDate = DateTime.Now;
				if (commonPrefs.CleanDriveShowNotifDate == DateTime.MinValue)
				{
					commonPrefs.CleanDriveShowNotifDate = DateTime.Now.AddDays(CleanConstants.delayAfterFirstLaunchDays);
				}
			}
			else
			{
				if (commonPrefs.CleanDriveShowNotifDate == DateTime.MinValue)
				{
					commonPrefs.CleanDriveShowNotifDate = DateTime.Now.AddMonths(CleanConstants.delayAfterCleanMnths);
				}
			}

			notifCleanReminder = new NotificationScheduler(commonPrefs.CleanDriveShowNotifDate);
			showCleanReminder();
		}

		private void showCleanReminder()
		{
			// If no CleanDrive entry is registered, the scheduler stays created but is never
			// started, so no reminder appears.
			var cdInfo = ToolsCenter.Tools.FirstOrDefault(x => x.toolID == "CleanDrive");
			if (cdInfo == null)
			{
				return;
			}

			notifCleanReminder.InformativeText = Strings.cleanDriveRemindNotif;
			notifCleanReminder.ActionButtonTitle = Strings.launch;
			notifCleanReminder.OtherButtonTitle = Strings.close;
			notifCleanReminder.OnTimeToSendNotifActivated += notifCleanReminder_OnCalculateSizeCheckStarted;
			notifCleanReminder.ButtonAction = new ExecuteAction(cdInfo.installPath);
			notifCleanReminder.AppID = ShellApi.GetCurrentAppID(cdInfo.toolName);
			notifCleanReminder.Start();
		}

		private void switchOffCleanReminder()
		{
			if (notifCleanReminder != null)
			{
				notifCleanReminder.SwitchOffScheduler();
			}
		}

		private void notifCleanReminder_OnCalculateSizeCheckStarted()
		{
			cleanLogic = new CalculateCleanAllLogic();
			cleanLogic.AllCompleted += CleanLogic_AllCompleted;
			cleanLogic.StartAll();
		}

		public void CleanLogic_AllCompleted(List<CalculatedFolder> calculatedFldrs)
		{
			Utils.execInDispatcher(() =>
			{
				// Get storage drives
				var storageDrv = new Dictionary<string, double>();
				// Sums per drive letter across all folders, in GB. Example: one folder with C: at
				// 2 GB and another with C: at 3 GB give C: = 5. Entries with an empty key are
				// skipped.
				foreach (var cf in calculatedFldrs)
				{
					if (cf.disksStoredOn == null || cf.disksStoredOn.Count == 0)
					{
						continue;
					}

					foreach (var driveSizes in cf.disksStoredOn)
					{
						if (String.IsNullOrEmpty(driveSizes.Key))
						{
							continue;
						}
						if (!storageDrv.ContainsKey(driveSizes.Key))
						{
							storageDrv.Add(driveSizes.Key, driveSizes.Value / SizeNomination.GB_DENOMINATOR);
						}
						else
						{
							storageDrv[driveSizes.Key] += driveSizes.Value / SizeNomination.GB_DENOMINATOR;
						}
					}
				}

				Dictionary<string, double> storageDrvToNotify = new Dictionary<string, double>();
				foreach (var driveUsed in storageDrv)
				{
					if (firstCleanLaunch || Utils.IsDriveStorageScarce(driveUsed.Value, driveUsed.Key))
					{
						storageDrvToNotify.Add(driveUsed.Key, driveUsed.Value);
					}
				}

				// Nothing to report: the next check moves delayAfterCleanMnths months ahead
				// without showing anything.
				if (storageDrvToNotify.Count == 0)
				{
					App.CommonPrefs.CleanDriveShowNotifDate = DateTime.Now.AddMonths(CleanConstants.delayAfterCleanMnths);
					return;
				}

				// Keeps the pair with the larger value, so the notification names the drive with
				// the most GB.
				var highestUsed = storageDrvToNotify.Aggregate((x, y) => x.Value > y.Value ? x : y);
				notifCleanReminder.LogoImagePath = notifCleanReminder.saveIconCache("pack://application:,,,/Images/appIcon.ico");
				notifCleanReminder.InformativeText = string.Format(Agent.Properties.Strings.cleanDriveRemindNotif, highestUsed.Value.ToString("0.00"), highestUsed.Key.ToUpper());
				notifCleanReminder.show();

				// After showing, the reminder comes back after delayWithoutActionDays.
				App.CommonPrefs.CleanDriveShowNotifDate = DateTime.Now.AddDays(CleanConstants.delayWithoutActionDays);
			});
		}
	}
}
