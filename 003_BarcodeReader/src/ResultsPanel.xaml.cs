/*
 * Decodes a barcode with ZXing and shows the result beside the decoded image. The image is either
 * a camera frame passed to ReadContent or the image already in imgQRImage, which
 * UploadAndReadImage loads from a file. The decoded text is shown as a clickable link or as plain
 * text, and the copy button and link context menu read back what MarkLink or MarkText stored.
 * Failures are shown only for the file image, so a camera frame with no barcode leaves the panel
 * as it was.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BarcodeReader.Properties;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ZXing;
using ZXing.Client.Result;

namespace BarcodeReader
{
    public partial class ResultsPanel : UserControl
    {
        public ResultsPanel()
        {
            InitializeComponent();
        }

        private void btnCopyToClip_Click(object sender, RoutedEventArgs e)
        {
            string decodedValue = this.txtDecodedLink.Visibility == Visibility.Visible ? LinkFromBarcode.NavigateUri.AbsoluteUri : txtDecoderContent.Text;
            Clipboard.SetText(decodedValue.ToString());
        }

        /// <summary>
        /// A null argument means "decode the shown file image", which turns on TryHarder and error
        /// display; a frame means camera mode, which beeps on success. Returns true only when a
        /// barcode is both decoded and parsed.
        /// </summary>
        public bool ReadContent(BitmapSource bitmapSource = null)
        {
            this.panelResults.IsEnabled = true;
            // read content in image
            IBarcodeReader reader = new ZXing.BarcodeReader();
            // TryHarder, which makes ZXing search the image more thoroughly, is on only for the
            // stored file image, not for camera frames.
            reader.Options.TryHarder = bitmapSource == null;
            BitmapSource BarcodeInput = bitmapSource == null ? (BitmapSource)this.imgQRImage.Source : bitmapSource;
            // The cast and the conversion run outside the try, so an exception here reaches the
            // caller; UploadAndReadImage catches it for the file path.
            Bitmap barcodeBitmap = ImageEncoding.ConvertToBitmap(BarcodeInput);
            
            try
            {
                Result result = reader.Decode(barcodeBitmap);
                // A null result means ZXing found no barcode in the image.
                if (result == null)
                {
                    if(bitmapSource == null)
                    {
                        MarkError();
                    }
                    return false;
                }
   

                // ResultParser sorts the raw text into a typed result; its ToString() is the text
                // that is shown, tested and copied below.
                ParsedResult parseresult = ResultParser.parseResult(result);
                if (parseresult != null)
                {
                    if (bitmapSource != null)
                    {
                        SystemSounds.Beep.Play();
                    }

                    Uri linkUri;
                    if(Regex.Match(parseresult.ToString(), @"(http|ftp|https):\/\/([\w\-_]+(?:(?:\.[\w\-_]+)+))([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?").Success && Uri.TryCreate(parseresult.ToString(), UriKind.Absolute, out linkUri))
                    {
                        // MarkLink builds a Uri from the same string, which TryCreate has just
                        // shown to be valid.
                        MarkLink(BarcodeInput, parseresult.ToString());
                    } else
                    {
                        MarkText(BarcodeInput, parseresult.ToString());
                    }

                    // Formats that getBarcodeDescription does not list give an empty string, so
                    // the label is formatted with a blank description.
                    string barcodeDescription = getBarcodeDescription(result.BarcodeFormat);
                    this.decodedLabel.Text = string.Format(Strings.lblDecoded, barcodeDescription);

                    // The source is logged as "Camera" or "File" from the same null test that
                    // picks the decoding mode.
                    CEP.log(CEP.ACTION_START,
                        new CEPDictionary{
                        {"Details", bitmapSource != null ? "Camera" : "File"},
                        {"Type", barcodeDescription}
                    });
                    // Runs after every successful parse, whether the image came from the camera or
                    // from a file.
                    App.MainWnd.stopBarcodeListener();
                } 
                else
                {
                    if(bitmapSource == null)
                    {
                        MarkError();
                    }
                    return false;
                }
          
            } 
            catch (Exception e)
            {
                // Decoding exceptions are logged and turned into a false return instead of
                // propagating.
                Logging.PTLogExt(Strings.errNoBarcode, e.Message);
                if (bitmapSource == null)
                {
                    MarkError();
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps each listed ZXing format to a localized description; every other format falls to
        /// the empty-string default.
        /// </summary>
        private string getBarcodeDescription(BarcodeFormat barcodeFormat)
        {
            switch (barcodeFormat)
            {
                case BarcodeFormat.AZTEC:
                    return ToolboxCommon.Properties.Strings.descAztec;
                case BarcodeFormat.CODABAR:
                    return ToolboxCommon.Properties.Strings.descCodabar;
                case BarcodeFormat.CODE_128:
                    return ToolboxCommon.Properties.Strings.descCode128;
                case BarcodeFormat.CODE_93:
                    return ToolboxCommon.Properties.Strings.descCode93;
                case BarcodeFormat.CODE_39:
                    return ToolboxCommon.Properties.Strings.descCode39;
                case BarcodeFormat.DATA_MATRIX:
                    return ToolboxCommon.Properties.Strings.descDataMatrix;
                case BarcodeFormat.EAN_13:
                    return ToolboxCommon.Properties.Strings.descEAN13;
                case BarcodeFormat.EAN_8:
                    return ToolboxCommon.Properties.Strings.descEAN8;
                case BarcodeFormat.ITF:
                    return ToolboxCommon.Properties.Strings.descITF;
                case BarcodeFormat.MSI:
                    return ToolboxCommon.Properties.Strings.descMSI;
                case BarcodeFormat.PDF_417:
                    return ToolboxCommon.Properties.Strings.descPDF417;
                case BarcodeFormat.PLESSEY:
                    return ToolboxCommon.Properties.Strings.descPlessey;
                case BarcodeFormat.QR_CODE:
                    return ToolboxCommon.Properties.Strings.descQRCode;
                case BarcodeFormat.UPC_A:
                    return ToolboxCommon.Properties.Strings.descUPCA;
                case BarcodeFormat.UPC_E:
                    return ToolboxCommon.Properties.Strings.descUPCE;
                case BarcodeFormat.RSS_14:
                    return ToolboxCommon.Properties.Strings.descRSS;
                case BarcodeFormat.RSS_EXPANDED:
                    return ToolboxCommon.Properties.Strings.descRSSExpanded;
                case BarcodeFormat.MAXICODE:
                    return ToolboxCommon.Properties.Strings.descMaxiCode;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Hides all result widgets but leaves imgQRImage unchanged. It always logs Details as
        /// "File", which matches every caller here, since each one is on the file path.
        /// </summary>
        private void MarkError()
        {
            this.errTxtMsg.Text = Strings.errNoBarcode;
            this.errorMsg.Visibility = Visibility.Visible;
            this.decodedLabel.Visibility = Visibility.Hidden;
            this.txtDecoderContent.Visibility = Visibility.Hidden;
            this.txtDecodedLink.Visibility = Visibility.Hidden;
            this.btnCopyToClip.Visibility = Visibility.Hidden;
            CEP.log(CEP.ACTION_START, new CEPDictionary { { "Details", "File" }, { "Type", "None" } });
        }
        /// <summary>
        /// Clears the hyperlink's inlines before adding the new run, so a second result replaces
        /// the old text instead of being appended to it. NavigateUri is the value that the click,
        /// copy and context-menu handlers read.
        /// </summary>
        private void MarkLink(BitmapSource barcodeInput, string result)
        {
            this.imgQRImage.Source = barcodeInput;
            this.errorMsg.Visibility = Visibility.Hidden;
            this.decodedLabel.Visibility = Visibility.Visible;
            this.LinkFromBarcode.Inlines.Clear();
            this.txtDecodedLink.Visibility = Visibility.Visible;
            this.txtDecoderContent.Visibility = Visibility.Hidden;

            LinkFromBarcode.NavigateUri = new Uri(result);

            Run run = new Run(result);
            LinkFromBarcode.Inlines.Add(run);

            this.btnCopyToClip.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Setting Text raises txtDecoderContent_TextChanged, which resizes the box by the change
        /// in character count.
        /// </summary>
        private void MarkText(BitmapSource barcodeInput, string result)
        {
            this.imgQRImage.Source = barcodeInput;
            this.errorMsg.Visibility = Visibility.Hidden;
            this.decodedLabel.Visibility = Visibility.Visible;
            this.txtDecoderContent.VerticalAlignment = VerticalAlignment.Top;
            this.txtDecoderContent.HorizontalAlignment = HorizontalAlignment.Left;
            this.txtDecoderContent.Foreground = System.Windows.Media.Brushes.Black;
            this.txtDecoderContent.AcceptsReturn = true;
            this.txtDecoderContent.Text = result;
            this.txtDecodedLink.Visibility = Visibility.Hidden;
            this.txtDecoderContent.Visibility = Visibility.Visible;
            this.txtDecoderContent.BorderThickness = new Thickness(1);
            this.btnCopyToClip.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns true whenever the image loads and decoding does not throw, even when no barcode
        /// is found; ReadContent then shows the error itself. A bad path, for example a relative
        /// one that new Uri rejects, is logged, reported in a modal box and marked as an error.
        /// </summary>
        internal bool UploadAndReadImage(string filename)
        {
            try
            {
                this.imgQRImage.Source = new BitmapImage(new Uri(filename));
                ReadContent();
                return true;
            } 
            catch (Exception e)
            {
                Logging.PTLogExt(Strings.errImageDetection, e.Message);
                MsgBox.showModal(Strings.errImageDetection, Strings.toolName);
                MarkError();
                return false;
            }
        }

        /// <summary>
        /// Height moves by one unit per character. Replacing 10 characters with 25 gives
        /// AddedLength 25 and RemovedLength 10, a net growth of 15, and the caret and view then
        /// move to the end of the text.
        /// </summary>
        private void txtDecoderContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            foreach (TextChange change in e.Changes)
            {
                this.txtDecoderContent.Height += change.AddedLength;
                this.txtDecoderContent.Height -= change.RemovedLength;
            }
            this.txtDecoderContent.SelectionStart = this.txtDecoderContent.Text.Length;
            this.txtDecoderContent.ScrollToEnd();
        }

        #region context menu

        private void LinkFromBarcode_Click(object sender, RoutedEventArgs e)
        {
            // Opens the URI through the shell, and Handled stops the click from routing further.
            Process.Start(new ProcessStartInfo(((System.Windows.Documents.Hyperlink)sender).NavigateUri.ToString()));
            e.Handled = true;
        }

        /// <summary>
        /// Builds a fresh one-item menu on each right-button press and sets it as txtDecodedLink's
        /// ContextMenu, replacing any earlier one; WPF then opens it on that element.
        /// </summary>
        private void LinkFromBarcode_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu contextMenu = new ContextMenu();

            MenuItem copyMenu = new MenuItem();
            copyMenu.Header = Strings.copy;
            copyMenu.Click += new RoutedEventHandler(CopyMenuItemClick);
            contextMenu.Items.Add(copyMenu);

            contextMenu.PlacementTarget = this.txtDecodedLink;
            this.txtDecodedLink.ContextMenu = contextMenu;
        }

        void CopyMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Copies the stored URI, not the shown run text, so the same normalized form as the
            // copy button is used.
            Clipboard.SetText(LinkFromBarcode.NavigateUri.AbsoluteUri);
        }

        #endregion
    }
}
