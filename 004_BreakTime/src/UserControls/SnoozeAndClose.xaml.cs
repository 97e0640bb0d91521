/*
 * Shows a topmost break window over one monitor, with a mm:ss countdown and up to two buttons. The
 * constructor stores the monitor bounds and sets the description and the starting countdown. When
 * the window handle exists, SourceInitialized places the window over those bounds without
 * activating it. Loaded then collapses each part whose bound text is empty. Either button raises
 * Clicked with its ClickType, raises OnBreakFullScreenClosed and closes the window.
 */
using BreakTime.Properties;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using ToolboxCommon;

namespace BreakTime.UserControls
{
    public partial class BreakFullScreenWindow : Window
    {
        #region Fields
        /// <summary>
        /// All three properties default to an empty string, so FillWindowDetails collapses the
        /// matching control unless a value is set before Loaded.
        /// </summary>
        public static readonly DependencyProperty InformativeTextProp = DependencyProperty.Register("InformativeText", typeof(string), typeof(BreakFullScreenWindow), new UIPropertyMetadata(""));
        public static readonly DependencyProperty ActionButtonTitleProp = DependencyProperty.Register("ActionButtonTitle", typeof(string), typeof(BreakFullScreenWindow), new UIPropertyMetadata(""));
        public static readonly DependencyProperty OtherButtonTitleProp = DependencyProperty.Register("OtherButtonTitle", typeof(string), typeof(BreakFullScreenWindow), new UIPropertyMetadata(""));
        private int monitorXPos;
        private int monitorYPos;
        private int monitorWidth;
        private int monitorHeight;

        #endregion
        #region Events

        public event Action<ClickType> Clicked;
        #endregion

        #region Constructors

        public BreakFullScreenWindow(int monitorWidth, int monitorHeight, int monitorXPos, int monitorYPos)
        {
            this.InitializeComponent();
            DataContext = this;

            // This text is still collapsed at load when InformativeText is empty, whatever it
            // says.
            txtBreakDesc.Text = Pluralize.Format("takeBreakDesc", (int)App.Prefs.BreakDuration);
            this.monitorXPos = monitorXPos;
            this.monitorYPos = monitorYPos;
            this.monitorWidth = monitorWidth;
            this.monitorHeight = monitorHeight;
            // A nonzero TestBreakDuration takes the place of BreakDuration. For example, a
            // TestBreakDuration of 0 and a BreakDuration of 5 give UpdateCountdown(5), which shows
            // "00:05".
            UpdateCountdown(App.Prefs.TestBreakDuration == 0 ? (int)App.Prefs.BreakDuration : App.Prefs.TestBreakDuration);
            // Details are applied at Loaded rather than here, so property values set after
            // construction are taken into account.
            Loaded += BreakFullScreenWindow_Loaded;
        }

        private void BreakFullScreenWindow_Loaded(object sender, RoutedEventArgs e)
        {
            FillWindowDetails();
        }

        #endregion

        #region Public Properties

        public event Action OnBreakFullScreenClosed;

        public string InformativeText
        {
            get { return (string)GetValue(InformativeTextProp); }
            set { SetValue(InformativeTextProp, value); }
        }

        public string ActionButtonTitle
        {
            get { return (string)GetValue(ActionButtonTitleProp); }
            set { SetValue(ActionButtonTitleProp, value); }
        }

        public string OtherButtonTitle
        {
            get { return (string)GetValue(OtherButtonTitleProp); }
            set { SetValue(OtherButtonTitleProp, value); }
        }

        #endregion

        #region Private Functions
        private void btnOtherButtonTitle_Click(object sender, RoutedEventArgs e)
        {
            // The click type is raised first, then the closed notification, and only then is the
            // window closed.
            Clicked?.Invoke(ClickType.OtherButton);
            OnBreakFullScreenClosed?.Invoke();
            Close();
        }

        private void btnActionButtonTitle_ButtonPressed()
        {
            Clicked?.Invoke(ClickType.ActionButton);
            OnBreakFullScreenClosed?.Invoke();
            Close();
        }

        #endregion 
        #region Public Functions
        public void FillWindowDetails()
        {
            if(string.IsNullOrEmpty(InformativeText))
                txtBreakDesc.Visibility = Visibility.Collapsed;
            if(string.IsNullOrEmpty(ActionButtonTitle))
                btnActionButtonTitle.Visibility = Visibility.Collapsed;
            if(string.IsNullOrEmpty(OtherButtonTitle))
                btnOtherButtonTitle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The mm\:ss format shows only the minutes and seconds parts, so 125 shows "02:05" and
        /// 3600 shows "00:00".
        /// </summary>
        public void UpdateCountdown(int elapsedSeconds)
        {
            var t = TimeSpan.FromSeconds(elapsedSeconds);

            string answer = t.ToString(@"mm\:ss");
            countdown.Text = answer;
        }
        #region UserControl Events with code behinds
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The handle is taken at SourceInitialized because the native window exists by then
            // and the window is not yet shown.
            var hwndSrc = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            IntPtr hWnd = hwndSrc.Handle;

           // HWND_TOPMOST keeps the window above others, and SWP_NOACTIVATE places it without
           // taking focus. The stored monitor position and size are passed straight to the native
           // call.
           Win32Api.SetWindowPos(hWnd, Win32Api.HWND_TOPMOST, monitorXPos, monitorYPos, monitorWidth, monitorHeight, Win32Api.SetWindowPosFlags.ShowWindow | Win32Api.SetWindowPosFlags.SWP_NOACTIVATE);
            this.UpdateLayout();
            // The null check skips the DPI layout step when dpiDecorator is null.
            dpiDecorator?.TransformLayout();
        }
        #endregion
        #endregion

    }
}
