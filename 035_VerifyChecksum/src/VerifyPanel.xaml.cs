using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ToolboxCommon;
using VerifyChecksum.Properties;

namespace VerifyChecksum
{
    /// <summary>
    /// Interaction logic for VerifyPanel.xaml
    /// </summary>
    public partial class VerifyPanel : UserControl
    {
        public static readonly DependencyProperty CalculatedHashProp = DependencyProperty.Register(nameof(CalculatedHash), typeof(string), typeof(VerifyPanel), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty CheckHashProp      = DependencyProperty.Register(nameof(CheckHash),      typeof(string), typeof(VerifyPanel), new UIPropertyMetadata(string.Empty));
        private static SolidColorBrush Green = new(Color.FromArgb(255, 122, 224, 78));
        private static SolidColorBrush Red   = new(Color.FromArgb(255, 255, 0, 36));
        private static SolidColorBrush LightGray = new(Color.FromArgb(25, 51, 51, 51));

        /// <summary>
        /// Bindable property responsible for checksum calculated
        /// </summary>
        public string CalculatedHash
        {
            get { return (string)GetValue(CalculatedHashProp); }
            set { SetValue(CalculatedHashProp, value); }
        }

        /// <summary>
        /// Bindable property responsible for checksum to check against
        /// </summary>
        public string CheckHash
        {
            get { return (string)GetValue(CheckHashProp); }
            set { SetValue(CheckHashProp, value); }
        }

        /// <summary>
        /// Full name of the calculated file appeared in drop
        /// </summary>
        public string FullFileName { get; private set; }

        /// <summary>
        /// Action that is used to inform mainWindow that open button was pressed
        /// </summary>
        public Action OpenButtonPressed;

        /// <summary>
        /// Action that is used to inform mainWindow that checksumType was changed
        /// </summary>
        public event Action<VerifyPanel> RecalculateHash;

        public VerifyPanel()
        {
            // Set before InitializeComponent so the XAML bindings to CalculatedHash and CheckHash
            // resolve against this panel.
            DataContext = this;
            InitializeComponent();
            // Starting from the placeholder text keeps the match line hidden until a real result
            // exists.
            clearOldResult();
            _mainPanel.Visibility = Visibility.Visible;
            // MaxLength alone would cut a long paste silently; OnPaste trims it instead.
            DataObject.AddPastingHandler(_compareString, OnPaste);
        }
        /// <summary>
        /// Method that handles pasting, PreviewPaste death. Allows you to paste up to 128 characters if string is empty or the remaining symbols.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            string? pastedText = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            pastedText = Utils.pasteSubstringOfText(_compareString.Text, pastedText, _compareString.MaxLength);
            // The default paste is canceled so the text is not inserted twice.
            e.CancelCommand();
            e.Handled = true;
            // Always appended at the end, whatever the caret position or selection; setting Text
            // raises TextChanged, which reruns the comparison.
            _compareString.Text += pastedText;
        }

        public void setResult(string res)
        {
            // Setting the bound value raises TargetUpdated on _result, which reruns the
            // comparison.
            CalculatedHash = res;
            _copy_Btn.Visibility = Visibility.Visible;
            _progress.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Method that prepare UI elements when checksum calculation is proceeding
        /// </summary>
        /// <param name="fileName"></param>
        public void prepareUIForCalculations(string fileName)
        {
            FullFileName = fileName;
            dropFileCanvas.FileIcon = Utils.extractIcon(fileName, true);
            dropFileCanvas.FileName = Utils.trimPath(dropFileCanvas.FileTextBlock, System.IO.Path.GetFileName(fileName), dropFileCanvas.FileTextBlock.MaxWidth);
            dropFileCanvas.switchDropGridUI();
            clearOldResult();
            // Must follow clearOldResult, which hides the progress ring.
            _progress.Visibility = Visibility.Visible;
            CalculatedHash = Strings.progressString;
        }

        /// <summary>
        /// Method that reset calculated hash related elements
        /// </summary>
        public void clearOldResult()
        {
            CalculatedHash = Strings.uploadedFileChecksum;
            _copy_Btn.Visibility = Visibility.Hidden;
            _progress.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Copy string on copy button press with animation
        /// </summary>
        private void copyBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                showCopyAnimation();
                Win32Api.CloseClipboard();
                Clipboard.SetText(CalculatedHash);
            }
            catch (Exception ex)
            {
                Logging.PTLog("Failed to copy string {0} to clipboard: {1}", CalculatedHash, ex);
            }
        }

        /// <summary>
        /// Fade in over 0.1 s, hold 0.2 s, fade out over 1.2 s, then hide: about 1.5 s in all. A
        /// new click restarts the chain because BeginAnimation replaces the running animation.
        /// </summary>
        private void showCopyAnimation()
        {
            _copiedPanel.Visibility = System.Windows.Visibility.Visible;
            var showCopied = new DoubleAnimation(1, TimeSpan.FromSeconds(0.1));
            var fix        = new DoubleAnimation(1, TimeSpan.FromSeconds(0.2));
            var hide       = new DoubleAnimation(0, TimeSpan.FromSeconds(1.2));
            showCopied.Completed += (s, e) => _copiedPanel.BeginAnimation(OpacityProperty, fix);
            fix.Completed  += (s, e) => _copiedPanel.BeginAnimation(OpacityProperty, hide);
            hide.Completed += (s, e) => { _copiedPanel.Visibility = System.Windows.Visibility.Hidden; };
            _copiedPanel.BeginAnimation(OpacityProperty, showCopied);
        }

        /// <summary>
        /// Prevent DropDown from closing by space or return key and make those buttons open DropDown
        /// </summary>
        private void comboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The sender is the ComboBox that the XAML attaches this handler to.
            ComboBox? comboBox = sender as ComboBox;
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                comboBox.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Relay OpenButton clicks to mainWindow
        /// </summary>
        private void dropFileCanvas_ButtonClick()
        {
            OpenButtonPressed?.Invoke();
        }

        /// <summary>
        /// Method that hide similarity marks when compareString is empty
        /// </summary>
        private void hashChangedEventHandler(object sender, RoutedEventArgs e)
        {
            // Runs for both TextChanged of the compare box and TargetUpdated of the result, so
            // either side changing re-evaluates the match.
            if (_compareString.Text != string.Empty)
            {
                _compareBackGrd.Visibility = Visibility.Hidden;
            }
            else
            {
                _compareBackGrd.Visibility = Visibility.Visible;
            }
            // Placeholder texts and empty strings never count as a value to compare.
            if (CalculatedHash != string.Empty && CalculatedHash != Strings.uploadedFileChecksum
             && _compareString.Text != string.Empty && _compareString.Text != Strings.compareTxt)
            {
                // Case-insensitive, so a pasted uppercase reference matches the lowercase hex
                // output.
                if (string.Equals(CalculatedHash, _compareString.Text, StringComparison.OrdinalIgnoreCase))
                {
                    _match.Foreground = new SolidColorBrush(Color.FromArgb(255, 87, 176, 48));
                    _match.Text = Strings.match;
                    _resultRect.Stroke  = Green;
                    _compareRect.Stroke = Green;
                }
                else
                {
                    _match.Text = Strings.doesntMatch;
                    _match.Foreground = Red;
                    _compareRect.Stroke = Red;
                    // LightGray is the same color as the default XAML stroke #19333333.
                    _resultRect.Stroke  = LightGray;
                }
                _match.Visibility = Visibility.Visible;
            }
            else
            {
                _match.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Event handler for combobox
        /// </summary>
        private void hash_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The panel only reports the change; recalculation is left to the subscriber.
            RecalculateHash?.Invoke(this);
        }
    }
}
