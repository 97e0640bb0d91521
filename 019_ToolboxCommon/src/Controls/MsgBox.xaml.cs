/*
 * Implements a modal message window whose text, hint, icon and buttons are set through properties
 * that write straight into named XAML elements. Buttons, ActionName and CancellationActionName
 * each recompute both button captions and the cancel button's visibility. HintIcon and MainImage
 * together decide which image is shown. showModal fills these properties in, centres the box on a
 * visible main window and returns Result, which the two click handlers set just before closing.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolboxCommon.Controls
{
    /// <summary>
    /// The toolbox message box: a bold MessageTitle, the Message, an optional hint line, an icon
    /// (MainImage, else the HintIcon kind) and up to two buttons.
    /// </summary>
    public partial class MsgBox : Window
    {
        private MsgBoxButton _buttons;
        private MsgBoxImage _hintIcon;
        private string _actionName;
        private string _cancellationActionName;

        public MsgBox()
        {
            InitializeComponent();
            Title = ToolboxApplication.getResouceString("toolName");
            // Setting Buttons here runs updateButtons once, so a box built without showModal still
            // gets captions and a hidden cancel button.
            Buttons = MsgBoxButton.OK;
        }

        /// <summary>
        /// Shows the box modally over the application's main window and returns the answer.
        /// </summary>
        public static MsgBoxResult showModal(string message, string title, MsgBoxButton button = MsgBoxButton.OK,
            MsgBoxImage image = MsgBoxImage.None, string hint = "", string actionName = null, string cancellationActionName = null)
        {
            var box = new MsgBox
            {
                Message = message, MessageTitle = title, Buttons = button, HintIcon = image, Hint = hint,
                ActionName = actionName, CancellationActionName = cancellationActionName
            };
            // Application.Current is null outside a WPF application, and the main window may be
            // hidden or may be this box itself; in those cases the box is shown without an owner.
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != box && owner.IsVisible)
            {
                box.Owner = owner;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // Blocks until a button handler or the window's own close button closes the box.
            box.ShowDialog();
            // Closing through the title bar sets no result, so the initial Cancel is returned.
            return box.Result;
        }

        public MsgBoxResult Result { get; private set; } = MsgBoxResult.Cancel;

        public string Message
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }

        public string MessageTitle
        {
            get { return _messageTitle.Text; }
            set { _messageTitle.Text = value; }
        }

        public string Hint
        {
            get { return _hint.Text; }
            set
            {
                _hint.Text = value;
                // An empty hint collapses the line so it takes no space in the layout.
                _hint.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public MsgBoxImage HintIcon
        {
            get { return _hintIcon; }
            set
            {
                _hintIcon = value;
                // An image set through MainImage wins. The kind is still remembered, so clearing
                // MainImage later falls back to its icon.
                if (MainImage == null)
                    setImage(systemIcon(value));
            }
        }

        /// <summary>
        /// An image shown in place of the HintIcon, e.g. the tool icon.
        /// </summary>
        public ImageSource MainImage
        {
            get { return _mainImage; }
            set
            {
                _mainImage = value;
                // Setting null restores the icon for the current HintIcon, or hides the image when
                // that kind has no system icon.
                setImage(value ?? systemIcon(_hintIcon));
            }
        }
        private ImageSource _mainImage;

        public MsgBoxButton Buttons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                updateButtons();
            }
        }

        /// <summary>
        /// Text of the default button; null keeps the text of the chosen button kind.
        /// </summary>
        public string ActionName
        {
            get { return _actionName; }
            set
            {
                _actionName = value;
                updateButtons();
            }
        }

        /// <summary>
        /// Text of the cancel button; setting it also shows that button.
        /// </summary>
        public string CancellationActionName
        {
            get { return _cancellationActionName; }
            set
            {
                _cancellationActionName = value;
                updateButtons();
            }
        }

        private void updateButtons()
        {
            // When several flags are set, Yes outranks Download and Download outranks OK; for
            // example, Yes|Download shows "Yes".
            string defaultText = _buttons.HasFlag(MsgBoxButton.Yes) ? "Yes"
                               : _buttons.HasFlag(MsgBoxButton.Download) ? "Download" : "OK";
            string cancelText = _buttons.HasFlag(MsgBoxButton.No) ? "No" : "Cancel";
            _defaultButton.Content = string.IsNullOrEmpty(_actionName) ? defaultText : _actionName;
            _cancelButton.Content = string.IsNullOrEmpty(_cancellationActionName) ? cancelText : _cancellationActionName;
            // The cancel button appears for Cancel or No, or whenever a custom cancel caption is
            // given, even with OK alone. Clicking it still reports Cancel.
            bool hasCancel = (_buttons & (MsgBoxButton.Cancel | MsgBoxButton.No)) != 0 || !string.IsNullOrEmpty(_cancellationActionName);
            _cancelButton.Visibility = hasCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void setImage(ImageSource source)
        {
            _image.Source = source;
            // A null source collapses the image, so a box with no icon leaves no empty gap.
            _image.Visibility = source == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private static ImageSource systemIcon(MsgBoxImage image)
        {
            System.Drawing.Icon icon;
            switch (image)
            {
                case MsgBoxImage.Info: icon = System.Drawing.SystemIcons.Information; break;
                case MsgBoxImage.Warning: icon = System.Drawing.SystemIcons.Warning; break;
                case MsgBoxImage.Error: icon = System.Drawing.SystemIcons.Error; break;
                case MsgBoxImage.Question: icon = System.Drawing.SystemIcons.Question; break;
                default: return null;
            }
            // Converts the GDI icon handle into a WPF bitmap; Int32Rect.Empty takes the whole
            // icon.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private void defaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Every default caption (Yes, Download, OK or a custom text) maps to DefaultAction, so
            // a caller can only tell the default choice from cancel.
            Result = MsgBoxResult.DefaultAction;
            Close();
        }

        private void cancelButtonClick(object sender, RoutedEventArgs e)
        {
            Result = MsgBoxResult.Cancel;
            Close();
        }
    }
}
