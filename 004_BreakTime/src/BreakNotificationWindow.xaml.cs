/*
 * Shows a toast-style break notification in the lower-right of the work area that does not take
 * focus, fades and widens into view, and reports user clicks through the Clicked event. Callers
 * set the string properties before the window loads. On Loaded the window hides itself, adds the
 * no-activate extended style, collapses any text or button whose property is empty, and then
 * queues showWindow. showWindow positions the window and runs the opacity and width animation on
 * mainBorder. Clicks map to ClickType values, IsCompleted changes what the action button reports,
 * and the close button also closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ToolboxCommon;
using System.Globalization;
using System.Windows.Threading;
using System.Windows.Interop;

namespace BreakTime {
	/// <summary>
	/// Interaction logic for BreakNotification.xaml
	/// </summary>
	public partial class BreakNotificationWindow : Window {
		/// <summary>
		/// Each text property defaults to an empty string, which GenerateNotifWindow treats as
		/// absent, collapsing the matching element.
		/// </summary>
		public static readonly DependencyProperty AppNameProp = DependencyProperty.Register(
			"AppName", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(defaultValue: ""));

		/// <summary>
		/// Registered under the name NotifTitle, which is the name the wrapper property below
		/// exposes, not the field's name.
		/// </summary>
		public static readonly DependencyProperty TitleProp = DependencyProperty.Register(
			"NotifTitle", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(defaultValue: ""));

		public static readonly DependencyProperty SubtitleProp = DependencyProperty.Register(
			"Subtitle", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(defaultValue: ""));

		public static readonly DependencyProperty InformativeTextProp = DependencyProperty.Register(
			"InformativeText", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(defaultValue: ""));

		public static readonly DependencyProperty ActionButtonTitleProp = DependencyProperty.Register(
			"ActionButtonTitle", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(defaultValue: ""));

		public static readonly DependencyProperty OtherButtonTitleProp = DependencyProperty.Register(
			"OtherButtonTitle", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(defaultValue: ""));

		public static readonly DependencyProperty LogoImagePathProp = DependencyProperty.Register(
			"LogoImagePath", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(defaultValue: ""));

		/// <summary>
		/// Extended style flag that keeps the window from becoming the foreground window when shown
		/// or clicked, so the toast does not take focus from the user's current window.
		/// </summary>
		private const int WS_EX_NOACTIVATE = 0x08000000;

		/// <summary>
		/// Raised with the kind of interaction. Every raise checks for null, so a window without
		/// subscribers still works.
		/// </summary>
		public event Action<ClickType> Clicked;		
		public string AppName {
			get { return (string)GetValue(AppNameProp); }
			set { SetValue(AppNameProp, value); }
		}
		public string NotifTitle {
			get { return (string)GetValue(TitleProp); }
			set { SetValue(TitleProp, value); }
		}
		public string Subtitle {
			get { return (string)GetValue(SubtitleProp); }
			set { SetValue(SubtitleProp, value); }
		}
		public string InformativeText {
			get { return (string)GetValue(InformativeTextProp); }
			set { SetValue(InformativeTextProp, value); }
		}
		public string ActionButtonTitle {
			get { return (string)GetValue(ActionButtonTitleProp); }
			set { SetValue(ActionButtonTitleProp, value); }
		}
		public string OtherButtonTitle {
			get { return (string)GetValue(OtherButtonTitleProp); }
			set { SetValue(OtherButtonTitleProp, value); }
		}
		public string LogoImagePath {
			get { return (string)GetValue(LogoImagePathProp); }
			set { SetValue(LogoImagePathProp, value); }
		}

		/// <summary>
		/// Panel width chosen by culture in the constructor. showWindow uses it as the end value of
		/// the width animation.
		/// </summary>
		private double _width;

		/// <summary>
		/// When true, the action button reports MarkAsCompleted instead of ActionButton.
		/// </summary>
		public bool IsCompleted = false;

		public BreakNotificationWindow() {
			InitializeComponent();
			DataContext = this;
			string currentCulture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
			// Russian, French and German get a wider 424-unit layout and every other language gets
			// 375. The same value goes to the window, _width and mainBorder.
			if (currentCulture == "ru" || currentCulture == "fr" || currentCulture == "de") {
				this.Width = _width = mainBorder.Width = 424.0;
			} else {
				this.Width = _width = mainBorder.Width = 375.0;
			};
			Rect workArea = SystemParameters.WorkArea;
			// Called with the default width 0, so Left starts at the work area's right edge until
			// showWindow repositions the window.
			updateWidthAndPosition();
			Loaded += NotificationWindow_Loaded;
		}
		private void NotificationWindow_Loaded(object sender, RoutedEventArgs e) {
			// Hidden before the style change and the queued animation, so the window does not
			// appear at full opacity before it fades in.
			Visibility = Visibility.Hidden;

			WindowInteropHelper wndHelper = new WindowInteropHelper(this);
			// Reads the current extended style and ORs in WS_EX_NOACTIVATE rather than replacing
			// it, which keeps any flags already set.
			Win32Api.WindowStyles exStyle = (Win32Api.WindowStyles)(int)Win32Api.GetWindowLong(wndHelper.Handle, Win32Api.SWL_Index.GWL_EXSTYLE);
			Win32Api.SetWindowLong(wndHelper.Handle, Win32Api.SWL_Index.GWL_EXSTYLE, (IntPtr)((int)exStyle | WS_EX_NOACTIVATE));

			GenerateNotifWindow();
		}

		/// <summary>
		/// Anchors the window's left edge width units left of the work area's right edge and its
		/// bottom 15 units above the work area's bottom. Example: with work area right 1920, bottom
		/// 1040, width 375 and ActualHeight 100, Left is 1545 and Top is 925.
		/// </summary>
		private void updateWidthAndPosition(int width = 0) {
			var workArea = System.Windows.SystemParameters.WorkArea;
			this.Left = workArea.Right - width;
			this.Top = workArea.Bottom - this.ActualHeight - 15;
		}


		private void showWindow(int width) {
			updateWidthAndPosition(width);

			// Both animations last 0.5 seconds, so the fade and the widening finish together.
			DoubleAnimation opacityAnim = new DoubleAnimation();
			opacityAnim.From = 0;
			opacityAnim.To = 1;
			opacityAnim.Duration = new Duration(TimeSpan.FromSeconds(0.5));

			DoubleAnimation widthAnim = new DoubleAnimation();
			widthAnim.From = 0;
			widthAnim.To = width;
			widthAnim.Duration = new Duration(TimeSpan.FromSeconds(0.5));

			Storyboard storyboard = new Storyboard();
			storyboard.Children.Add(opacityAnim);
			storyboard.Children.Add(widthAnim);


			// Targets are resolved by name within this window's name scope, which is why Begin is
			// given this.
			Storyboard.SetTargetName(opacityAnim, mainBorder.Name);
			Storyboard.SetTargetName(widthAnim, mainBorder.Name);

			Storyboard.SetTargetProperty(opacityAnim, new PropertyPath(OpacityProperty));
			Storyboard.SetTargetProperty(widthAnim, new PropertyPath(WidthProperty));

			this.Visibility = Visibility.Visible;
			storyboard.Begin(this);
		}

		public void GenerateProgressLogoIcon(double progress) {
			// LogoImagePath must be an absolute URI string, because new Uri throws for a relative
			// path. The frame size passed on is 28 times the value Utils.getDpi returns, and
			// progress is applied through Utils.prepareProgressImage.
			IconBitmapDecoder ibd = new IconBitmapDecoder(new Uri(this.LogoImagePath), BitmapCreateOptions.None, BitmapCacheOption.Default);
			double dpi = Utils.getDpi(this, true);
			ImageSource iconFrame = Utils.loadIconFrame(ibd, 28.0 * dpi);
			progressIcon.Source = Utils.prepareProgressImage(mainBorder, iconFrame, progress);
		}
		
		private void widthAnim_Completed(object sender, EventArgs e) {
			// Reports OtherButton and then closes, the same outcome as the close button.
			if(Clicked != null) Clicked.Invoke(ClickType.OtherButton);    // Other button
			this.Close();
		}
		
		
		private void GenerateNotifWindow() {
			// Properties are checked only here, so later changes neither collapse nor restore
			// elements.
			if (string.IsNullOrEmpty(NotifTitle)) {
				txtNotifTitle.Visibility = Visibility.Collapsed;
			}
			if (string.IsNullOrEmpty(Subtitle)) {
				txtSubtitle.Visibility = Visibility.Collapsed;
			}
			if (string.IsNullOrEmpty(InformativeText)) {
				txtInformativeText.Visibility = Visibility.Collapsed;
			}

			if (string.IsNullOrEmpty(ActionButtonTitle)) {
				btnActionButtonTitle.Visibility = Visibility.Collapsed;
			}
			
			if (string.IsNullOrEmpty(OtherButtonTitle)) {
				btnOtherButtonTitle.Visibility = Visibility.Collapsed;
			}

			// Queued on the dispatcher instead of called directly, so showWindow runs after the
			// Loaded handler has returned.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => this.showWindow((int)_width)));
		}
		private void Window_MouseDown (object sender, MouseButtonEventArgs e) {
			// A mouse press anywhere on the window reports Toast.
			if (Clicked != null) Clicked.Invoke(ClickType.Toast);
		}

		private void notifOtherButtonClicked(object sender, RoutedEventArgs e) {
			// Reports OtherButton but does not close the window.
			if (Clicked != null) Clicked.Invoke(ClickType.OtherButton);
		}
		private void closeNotifClicked(object sender, RoutedEventArgs e) {
			if (Clicked != null) Clicked.Invoke(ClickType.OtherButton);
			this.Close();
		}
		private void mainBorder_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
			// The close button is visible only while the pointer is over mainBorder.
			btnClose.Visibility = Visibility.Visible;
		}
		private void mainBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
			btnClose.Visibility = Visibility.Collapsed;
		}
		
		private void btnActionButtonTitle_ButtonPressed() {
			// Reports MarkAsCompleted when IsCompleted is true and ActionButton otherwise.
			if (Clicked != null) Clicked.Invoke(IsCompleted ? ClickType.MarkAsCompleted : ClickType.ActionButton);
		}
		private void Window_SourceInitialized(object sender, EventArgs e) {
			// SourceInitialized is the first point at which the window handle exists, so the blur
			// is applied here.
			WindowTweaks.enableWindowBlur(this);
		}
	}
}
