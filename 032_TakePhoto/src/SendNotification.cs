/*
 * Shows a desktop notification after a photo is saved, letting the user reveal the file in the
 * explorer or open it. Clicks and dismissal both end in one check, which shuts the application
 * down if it ran only for an instant photo and no main window is open.
 */
using System;
using System.Diagnostics;
using System.Windows;
using TakePhoto.Properties;
using ToolboxCommon;
using ToolboxCommon.Notifications;
using Application = System.Windows.Application;
using Strings = TakePhoto.Properties.Strings;

namespace TakePhoto
{
    public static class SendNotification
    {
        #region Public Methods

        public static void SendTakePhotoNotification(string destinationPhoto)
        {
            ToolboxCommon.Notification notify = new ToolboxCommon.Notification();
            notify.AppName = Strings.toolName;
            // The photo path rides on the notification itself, so the click handler reads it back
            // from the sender.
            notify.Argument = destinationPhoto;
            notify.ActionButtonTitle = ToolboxCommon.Properties.Strings.open;
            notify.Title = Strings.cameraNotifTitle;
            notify.InformativeText = Strings.photoCapturedInfoText;
            notify.OtherButtonTitle = Strings.close;
            notify.Clicked += notify_Clicked;
            notify.Dismissed += Notify_Dismissed;
            notify.LogoImagePath = @"pack://application:,,,/Images/appIcon.ico";
            notify.Show();
        }

        private static void Notify_Dismissed(object sender)
        {
            closeApplicationIfNeeded();
        }

        #endregion

        #region Private Methods

        static void notify_Clicked(object sender, ClickType clickType)
        {
            var p = sender as ToolboxCommon.Notification;
            switch (clickType)
            {
                case ClickType.Action:
                    Utils.ShowFileInExplorer(p.Argument);
                    break;
                case ClickType.Other:
                    // UseShellExecute opens the path with whatever application the shell
                    // associates with its file type.
                    new Process
                    {
                        StartInfo = new ProcessStartInfo { FileName = p.Argument, UseShellExecute = true }
                    }.Start();
                    break;
                default:
                    break;
            }
            closeApplicationIfNeeded();
        }

        private static void closeApplicationIfNeeded()
        {
            // BeginInvoke queues the check on the UI thread, so it runs after the notification
            // event returns, whichever thread raised it.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // If either condition fails, the application keeps running.
                if (App.Prefs.makeInstantPhoto && App.MainWnd == null)
                {
                    Application.Current.Shutdown();
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion
    }
}
