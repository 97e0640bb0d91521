/*
 * Drives a camera view that shows a live preview, a camera-detection panel or an error message,
 * depending on the style passed to showPanels. A click on the capture button is passed to
 * App.takePhotoClick. A file picked in an open-file dialog is passed out through OnUploadImage, so
 * whoever subscribes does the decoding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BarcodeReader.Properties;
using Microsoft.Win32;
using ToolboxCommon.Controls;

namespace BarcodeReader
{
    public partial class CameraPanel : UserControl
    {
        public event Action<string> OnUploadImage;

        /// <summary>
        /// Order matters: showPanels shows the error text for every value from NoCameraError
        /// onward, so a new non-error value must go before NoCameraError.
        /// </summary>
        internal enum DisplayStyles
        {
            None,
            Preview,
            DetectCamera,
            NoCameraError,
            CameraBusyError,
            NoFormatError
        }

        public CameraPanel()
        {
            InitializeComponent();
        }

        private void CameraCapture_Click(object sender, RoutedEventArgs e)
        {
            App.takePhotoClick();
        }

        internal void showPanels(DisplayStyles style)
        {
            this.imgWebCam.Visibility = style == DisplayStyles.Preview ? Visibility.Visible : Visibility.Hidden;
            // Compares ordinals, so NoCameraError, CameraBusyError and NoFormatError all share
            // this one text block.
            this.notFoundText.Visibility = style >= DisplayStyles.NoCameraError ? Visibility.Visible : Visibility.Hidden;
            this.detectCameraPanel.Visibility = style == DisplayStyles.DetectCamera ? Visibility.Visible : Visibility.Hidden;
            

            // None and DetectCamera set no text or camera here; for them the visibility lines
            // above are the whole effect.
            switch (style)
            {
                case DisplayStyles.Preview:
                    // The preview re-attaches App.CurrentCamera each time it is shown, so a
                    // changed camera is picked up on the next call.
                    this.imgWebCam.attachCamera(App.CurrentCamera);
                    break;
                case DisplayStyles.NoCameraError:
                    this.notFoundText.Text = Strings.cameraNotFound;
                    break;
                case DisplayStyles.NoFormatError:
                    this.notFoundText.Text = Strings.formatNotFound;
                    break;
                case DisplayStyles.CameraBusyError:
                    this.notFoundText.Text = Strings.cameraIsBusy;
                    break;
            }
        }

        private void btnUploadImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image Files|*.jpg;*.png;*.bmp;*.gif";
            openFileDialog.Title = Strings.saveFileTitle;
            openFileDialog.RestoreDirectory = true;
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // raises nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                // With no subscribers the chosen path is silently dropped.
                OnUploadImage?.Invoke(openFileDialog.FileName);
            }
            
        }
    }
}
