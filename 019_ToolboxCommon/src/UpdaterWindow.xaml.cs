/*
 * Shows a WPF window that reports the steps and outcome of an update run driven by an UpdaterLogic
 * object: checking, downloading, failure or no-update results, and a finished download that offers
 * installation. Each public show method fills a bold title, a description, a throbber and up to
 * two buttons through one shared routine. That routine also shows the window on first use and
 * plays a system sound. Button clicks only raise the InstallButtonClicked and UpdateCancelled
 * events, leaving the decision to subscribers. User attempts to close the window are refused, so
 * closeUpdaterWindow is the only way to close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolboxCommon.Updater.Resources;

namespace ToolboxCommon
{
    /// <summary>
    /// Interaction logic for UpdaterWindow.xaml
    /// </summary>
    public partial class UpdaterWindow : Window
    {
        /// <summary>
        /// Supplies the product name for message text and the icon URI used in the constructor.
        /// </summary>
        private UpdaterLogic _updaterLogic;

        private enum MessageSoundType
        {
            None,
            Information,
            Error
        }

        public event Action InstallButtonClicked;
        public event Action UpdateCancelled;

        /// <summary>
        /// Set only by closeUpdaterWindow; while it is false, OnClosing cancels every close,
        /// including the title-bar close button.
        /// </summary>
        private bool _forceClose;

        public UpdaterWindow(UpdaterLogic updaterLogic)
        {
            InitializeComponent();

            _updaterLogic = updaterLogic;
            _forceClose = false;

            Title = string.Format(UpdaterResources.windowTitle, _updaterLogic.LocalizableProductName);
            // The same icon URI is loaded twice: here as the window icon, with OnLoad so the
            // bitmap is read immediately, and below as a 128-pixel image for the large picture in
            // the window.
            Icon = (ImageSource)BitmapFrame.Create(new Uri(_updaterLogic.AppIcon), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            _updaterIcon.Source = Utils.extractIconFromUri(_updaterLogic.AppIcon, 128);

            _cancelButton.Tag = 0;
        }

        public void showUpdateResult(UpdaterLogic.UpdateResults updateResult)
        {
            // Any result value not listed here leaves the window unchanged and plays no sound.
            switch (updateResult)
            {
                case UpdaterLogic.UpdateResults.CheckError:
                case UpdaterLogic.UpdateResults.ParseError:
                case UpdaterLogic.UpdateResults.DownloadError:
                    showMessageWithBoldTitle(
                        string.Format(UpdaterResources.updateError, _updaterLogic.LocalizableProductName),
                        UpdaterResources.updateErrorSubtext, true, UpdaterResources.close, null, MessageSoundType.Error);
                    break;

                case UpdaterLogic.UpdateResults.UnableToConnect:
                    showMessageWithBoldTitle(
                        UpdaterResources.unableToConnect,
                        UpdaterResources.unableToConnectSubtext, true, UpdaterResources.close, null, MessageSoundType.Error);
                    break;

                case UpdaterLogic.UpdateResults.NothingToUpdate:
                    showMessageWithBoldTitle(
                        string.Format(UpdaterResources.nothingToUpdate, _updaterLogic.LocalizableProductName),
                        null, true, UpdaterResources.close, null, MessageSoundType.Information);
                    break;
            }
        }

        public void showCheckingForUpdates()
        {
            showMessage(UpdaterResources.checking, false, UpdaterResources.cancel, null, MessageSoundType.None);
        }

        public void showDownloadingUpdates(bool resource, int percentage = 0)
        {
            string msg;
            // With resource false the percentage is formatted into the text, so 42 produces the
            // progress message with 42 in it; with resource true the percentage is ignored.
            if (!resource)
                msg = string.Format(UpdaterResources.downloadingWithProgress, percentage);
            else
                msg = UpdaterResources.downloadingResources;

            // Passes activate as false so that frequent progress updates do not steal focus each
            // time.
            showMessage(msg, false, UpdaterResources.cancel, null, MessageSoundType.None, false);
        }

        public void showDownloadCompleted()
        {
            var newVersionAvailable = string.Format(UpdaterResources.newVersionAvailable, _updaterLogic.LocalizableProductName);
            showMessageWithBoldTitle(newVersionAvailable, null, true, UpdaterResources.close, UpdaterResources.install, MessageSoundType.Information);
        }

        private void showMessageWithBoldTitle(string boldMessage, string message, bool hideThrobber, string cancelBtnText, string secondBtnText, MessageSoundType messageSoundType)
        {
            // Only this path sets the bold title; showMessage never clears it, so an earlier title
            // stays above later plain messages.
            _infoTitle.Text = boldMessage;
            showMessageImp(message, hideThrobber, cancelBtnText, secondBtnText, messageSoundType);
        }

        private void showMessage(string message, bool hideThrobber, string cancelBtnText, string secondBtnText, MessageSoundType messageSoundType, bool activate = true)
        {
            _infoDesc.Visibility = Visibility.Visible;
            showMessageImp(message, hideThrobber, cancelBtnText, secondBtnText, messageSoundType, activate);
        }

        private void showMessageImp(string message, bool hideThrobber, string cancelBtnText, string secondBtnText, MessageSoundType messageSoundType, bool activate = true)
        {
            _throbber.Visibility = (hideThrobber) ? Visibility.Collapsed : Visibility.Visible;

            // Only null hides the description; an empty string keeps it visible with no text.
            _infoDesc.Visibility = (message == null) ? Visibility.Collapsed : Visibility.Visible;
            _infoDesc.Text = message;

            _cancelButton.Content = cancelBtnText;
            // Both buttons collapse on null or empty text, so passing null as secondBtnText hides
            // the install button.
            _cancelButton.Visibility = (string.IsNullOrEmpty(cancelBtnText)) ? Visibility.Collapsed : Visibility.Visible;

            _installButton.Content = secondBtnText;
            _installButton.Visibility = (string.IsNullOrEmpty(secondBtnText)) ? Visibility.Collapsed : Visibility.Visible;

            // The first message shows the window, with ShowActivated so it takes focus even when
            // activate is false; later calls only update the content.
            if (Visibility != Visibility.Visible)
            {
                ShowActivated = true;
                Show();
            }

            if (activate)
                Activate();

            // MessageSoundType.None plays nothing.
            switch (messageSoundType)
            {
                case MessageSoundType.Information:
                    System.Media.SystemSounds.Asterisk.Play();
                    break;
                case MessageSoundType.Error:
                    System.Media.SystemSounds.Hand.Play();
                    break;
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            onUpdateCancelled();
        }

        private void onInstallButtonClick()
        {
            if (InstallButtonClicked != null)
                InstallButtonClicked();
        }

        private void onUpdateCancelled()
        {
            if (UpdateCancelled != null)
                UpdateCancelled();
        }

        private void installButton_Click(object sender, RoutedEventArgs e)
        {
            onInstallButtonClick();
        }

        private void onMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless area be dragged to move the window while the left button is
            // held.
            DragMove();
        }

        public void closeUpdaterWindow()
        {
            _forceClose = true;
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The base handler runs first, then the close is cancelled unless closeUpdaterWindow
            // set the flag.
            base.OnClosing(e);
            if (_forceClose == false)
                e.Cancel = true;
        }
    }
}
