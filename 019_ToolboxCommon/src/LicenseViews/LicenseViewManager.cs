/*
 * Runs the license user interface as a lazily created singleton, together with a shared heartbeat
 * timer that keeps the license renewed. Panels are stacked inside a grid of a main window: a
 * forward switch pushes the panel being left onto `_panels`, and a switch back pops it.
 * `processPanelSwitch` slides the two panels by the window width, and `finishAnimation` removes
 * the panel that was left from the grid. Reaching the normal face clears the history. `setupViews`
 * must supply the window, grid and normal face before any switch. Google and Facebook sign-in run
 * in a separate window, and their results come back to the UI thread through
 * `Dispatcher.BeginInvoke`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Threading;

using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Web.Script.Serialization;

using ToolboxCommon.LicenseViews;

using ToolboxCommon.License;

using ToolboxCommon;

using ToolboxCommon.Properties;
using System.Resources;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ToolboxCommon.LicenseViews
{
	public class LicenseViewManager
	{
		/// <summary>
		/// Default spacing between renewals, used when computing the next heartbeat date after
		/// sign-in.
		/// </summary>
		protected static TimeSpan _heartBeatIntervalDefault = TimeSpan.FromDays(7);
		/// <summary>
		/// Regular tick period of the timer: once the first tick has passed, the timer wakes hourly
		/// and checks whether a renewal is due.
		/// </summary>
		protected static TimeSpan _heartBeatTimerInterval = TimeSpan.FromHours(1);
		/// <summary>
		/// Short first tick, so a heartbeat that is already due runs soon after startup rather than
		/// an hour later.
		/// </summary>
		protected static TimeSpan _heartBeatTimerIntervalInitial = TimeSpan.FromSeconds(11);
		protected static TimeSpan _heartBeatInterval = _heartBeatIntervalDefault;

		protected static TimeSpan _heartBeatIntervalOneDay = TimeSpan.FromDays(1);

		/// <summary>
		/// A single static timer shared by all instances. A `DispatcherTimer` raises Tick on the
		/// dispatcher of the thread that created it, so `processLicenseTimer` runs on that thread.
		/// </summary>
		protected static DispatcherTimer _heartBeatTimer = new DispatcherTimer();

		/// <summary>
		/// Set when a renewal reports that the license was deactivated. `updateLicensePanelsInst`
		/// shows it on the expired panel and then clears it, so the error is shown once.
		/// </summary>
		protected static Result? _heartBeatResult = null;

		/// <summary>
		/// The panel now on screen. It is null before the first switch and after the main window
		/// closes. A switch assigns it immediately, before the slide animation finishes.
		/// </summary>
		protected LicensePanel _curPanel = null;
		/// <summary>
		/// The panel supplied by `setupViews`. Unlike other panels, it is never removed from the
		/// grid; `finishAnimation` only collapses it.
		/// </summary>
		protected LicensePanel _normalFace = null;

		protected Grid _mainGrid = null;
		protected Window _mainWindow = null;
		protected Window _authorizeWindow = null;

		public static Action BuyButtonAction;

		protected static Action _onCloseCallback = null;

		/// <summary>
		/// UTC time after which a tick performs a renewal. On first construction it still holds
		/// `DateTime.MinValue`, so the constructor sees the current time as later and picks the
		/// short initial interval.
		/// </summary>
		protected static DateTime _nextHeartBeatDate;

		public static string Title { get; set; }
		public static bool UseForTools { get; protected set; }

		public static event Action LicenseAccepted;
		public static event Action<LicensePanels, LicensePanels> PanelsSwitching;
		public static event Action<LicensePanels> PanelsSwitched;
		public static event Action ForceLicenseWindowClosed;
		public static event Action OnQuitToolbox;

		/// <summary>
		/// Raises `OnQuitToolbox` only if a handler is subscribed.
		/// </summary>
		internal static void quitToolbox()
		{
			if(OnQuitToolbox != null)
			{
				OnQuitToolbox();
			}
		}
		/// <summary>
		/// Returns null when the stored window is not a `LicenseWindow`.
		/// </summary>
		public static LicenseWindow MainWindow
		{
			get
			{
				return Instance._mainWindow as LicenseWindow;
			}
		}

		/// <summary>
		/// Resolves the host window in order: the stored main window, then the first `Window` found
		/// walking up the grid's logical parents, then any open window whose type name is
		/// "MainWindow". It returns null if none match.
		/// </summary>
		public static Window LicenseWindow
		{
			get
			{
				if (null != Instance._mainWindow)
					return Instance._mainWindow;

				if (null != Instance._mainGrid)
				{
					// The walk stops at the first parent that is not a `FrameworkElement`, since
					// only those expose `Parent` here.
					for (DependencyObject parent = Instance._mainGrid.Parent; null != parent; parent = (parent as FrameworkElement).Parent)
					{
						if (parent is Window)
							return parent as Window;
						else if (!(parent is FrameworkElement))
							break;
					}
				}

				foreach (Window wnd in Application.Current.Windows)
				{
					if (wnd.GetType().Name == "MainWindow")
						return wnd;
				}

				return null;
			}
		}

		public static LicenseViewManager _instance = null;

		/// <summary>
		/// The first access creates the instance, and construction also configures the heartbeat
		/// timer. Any static member that goes through `Instance` therefore triggers that setup.
		/// </summary>
		public static LicenseViewManager Instance
		{
			get
			{
				if (null == _instance)
				{
					_instance = new LicenseViewManager();
				}
				return _instance;
			}
		}

		/// <summary>
		/// A stack built on `List` so that callers can also use `Clear` and `Contains`. `Peek` and
		/// `Pop` on an empty stack index -1 and throw `ArgumentOutOfRangeException`.
		/// </summary>
		public class PanelsStack<T> : List<T> where T : LicensePanel
		{
			public T Peek()
			{
				return this[this.Count - 1];
			}

			public T Pop()
			{
				T value = this[this.Count - 1];
				RemoveAt(Count - 1);
				return value;
			}

			public void Push(T value)
			{
				Add(value);
			}
		}

		protected PanelsStack<LicensePanel> _panels = new PanelsStack<LicensePanel>();

		/// <summary>
		/// Configures the timer but does not start it; `updateHeartBeatState` starts it. A positive
		/// heartbeat preference below 3600 seconds replaces both the renewal spacing and the tick
		/// period. For example, 600 gives a tick every 10 minutes, with the next date set to now so
		/// the first tick renews.
		/// </summary>
		public LicenseViewManager()
		{
			if(!LicenseManager.License.IsLicenseFromPD())
			{
				var hbintHours = LicenseManager.Prefs.HeartBeatIntervalSecs;

				// A preference of zero, or of 3600 seconds or more, is ignored here and the
				// default schedule applies.
				if(hbintHours > 0 && hbintHours < _heartBeatTimerInterval.TotalSeconds)
				{
					_heartBeatInterval = _heartBeatTimer.Interval = TimeSpan.FromSeconds(hbintHours);
					_nextHeartBeatDate = DateTime.UtcNow;
					Logging.PTLog("Using heartbeat interval {0} seconds", _heartBeatInterval);
				}
				else
				{
					DateTime now = DateTime.UtcNow;
					if (now > _nextHeartBeatDate)
					{
						_heartBeatTimer.Interval = _heartBeatTimerIntervalInitial;
					}
					else
					{
						_heartBeatTimer.Interval = _heartBeatTimerInterval;
						// This branch loads the persisted next date, and ticks come hourly from
						// the start.
						_nextHeartBeatDate = LicenseManager.Prefs.HeartBeatNextDate;
					}
					Logging.PTLog("Initial heartbeat interval {0} seconds, next {1}", _heartBeatTimer.Interval, _nextHeartBeatDate.ToString());
				}
				_heartBeatTimer.Tick += heartBeatTimerTick;
			}
		}

		public static LicensePanels CurrentPanel
		{
			get
			{
				// Returns `None` while no panel is shown.
				return null != Instance._curPanel ? Instance._curPanel.PanelType : LicensePanels.None;
			}
		}

		public static T getCurrent<T>() where T: LicensePanel
		{
			return Instance._curPanel as T;
		}

		public static LicensePanels PreviousPanel
		{
			get
			{
				// The top of the stack is the panel that was shown just before the current one.
				return 0 < Instance._panels.Count ? Instance._panels.Peek().PanelType : LicensePanels.None;
			}
		}

		public static T getPrevious<T>() where T: LicensePanel
		{
			return 0 < Instance._panels.Count ? Instance._panels.Peek() as T : null;
		}

		protected ImageSource _backButton = null;
		protected ImageSource _mainWindowImage = null;

		public static ImageSource mainWindowImage
		{
			get
			{
				return Instance._mainWindowImage;
			}
		}

		public static void setMainWindowImageUri(string uri)
		{
			// Decodes the icon at the given URI and keeps its 128-pixel frame as the window image.
			IconBitmapDecoder defBitmap = new IconBitmapDecoder(new Uri(uri), BitmapCreateOptions.None, BitmapCacheOption.Default);
			Instance._mainWindowImage = Utils.loadIconFrame(defBitmap, 128);
		}

		public static string toolBuyDescription
		{
			get;
			set;
		}

		/// <summary>
		/// Clears the current panel first, so the next switch starts over from the normal face.
		/// `updateHeartBeat` only queues its work, so it runs after this handler returns.
		/// </summary>
		private static void mainWindowClosed(object sender, EventArgs e)
		{
			Instance._curPanel = null;
			updateHeartBeat();
			Instance._mainWindow = null;

			if (null != _onCloseCallback)
				_onCloseCallback();
		}

		/// <summary>
		/// Must run before any panel switch: switching adds panels to `_mainGrid` and sizes the
		/// slide by `_mainWindow.Width`.
		/// </summary>
		protected static void setupViews(Window mainWindow, Grid mainGrid, LicensePanel normalFace)
		{
			Instance._mainWindow = mainWindow;
			Instance._mainGrid = mainGrid;
			Instance._normalFace = normalFace;
		}

		/// <summary>
		/// `forced` turns off the slide animation for the panels chosen by license state.
		/// </summary>
		public static LicensePanels updateLicensePanels(bool forced = false)
		{
			return Instance.updateLicensePanelsInst(forced);
		}

		/// <summary>
		/// Chooses a panel from the license state, in this order: the PD case goes to the normal
		/// panel; not signed in and not business goes to try-or-buy; an invalid trial goes to
		/// time-to-buy; invalid with a past expiration date goes to expired, and otherwise to
		/// try-or-buy. Valid but past the main date, or with a failed heartbeat, goes to expired
		/// with an error. Anything else is accepted.
		/// </summary>
		protected virtual LicensePanels updateLicensePanelsInst(bool forced = false)
		{
			if (LicenseManager.License.IsLicenseFromPD())
			{
				licenseSwitchPanelInst(LicensePanels.NormalPanel, false);
				return LicensePanels.NormalPanel;
			}
			if (!LicenseManager.Account.IsSignedIn() && !LicenseManager.License.isBusiness())
			{
				licenseSwitchPanelInst(LicensePanels.TryOrBuyPanel, false);
				return LicensePanels.TryOrBuyPanel;
			}
			else if (!LicenseManager.License.IsValid())
			{
				if (LicenseManager.License.IsTrial())
				{
					licenseSwitchPanelInst(LicensePanels.TimeToBuy, !forced);
					return LicensePanels.TimeToBuy;
				}
				DateTime? expDate = LicenseManager.License.GetExpirationDate();

				// The expired case does not return here, so the result is whatever `CurrentPanel`
				// reports after the switch.
				if (expDate != null && expDate < DateTime.Now)
					licenseSwitchPanelInst(LicensePanels.ExpiredPanel, !forced);
				else
				{
					licenseSwitchPanelInst(LicensePanels.TryOrBuyPanel, !forced);
					return LicensePanels.TryOrBuyPanel;
				}
			}
			else if (LicenseManager.License.mainDateReached() || (null != _heartBeatResult && _heartBeatResult.Value.IsFailed()))
			{
				licenseSwitchPanelInst(LicensePanels.ExpiredPanel, !forced);
				((ExpiredPanel)_curPanel).showHeartBeatError(_heartBeatResult);
				_heartBeatResult = null;
			}
			else
			{
				OnLicenseAccepted();
				// In tool mode, acceptance leaves the current panel in place and only raises the
				// events.
				if (!UseForTools)
					licenseSwitchPanelInst(LicensePanels.NormalPanel);
				return LicensePanels.NormalPanel;
			}
			return CurrentPanel;
		}

		public static void forceActivationClosed()
		{
			Instance.OnForceLicenseWindowClosed();
		}

		public static void licenseSwitchPanel(LicensePanels panelType, bool animation = true)
		{
			Instance.licenseSwitchPanelInst(panelType, animation);
		}

		/// <summary>
		/// Does nothing if the requested type is already shown. The first switch pushes the normal
		/// face, so switching back returns to it. Without a normal face, the main window is closed
		/// instead of switching. `NormalPanel` reuses `_normalFace`; every other type gets a new
		/// instance added to the grid.
		/// </summary>
		protected void licenseSwitchPanelInst(LicensePanels panelType, bool animation = true)
		{
			if (panelType == CurrentPanel)
				return;

			if (null == _curPanel)
			{
				// use normal view
				if (null == _normalFace)
				{
					finalizeLicense();
					return;
				}
				_panels.Push(_normalFace);
			}
			else
			{
				_panels.Push(_curPanel);
			}

			if (panelType == LicensePanels.NormalPanel)
				_curPanel = _normalFace;
			else
			{
				_curPanel = createPanel(panelType);
				_mainGrid.Children.Add(_curPanel);
			}

			processPanelSwitch(animation, false);
		}

		/// <summary>
		/// The switching event receives the previous and current types after `_curPanel` has
		/// already changed. With animation and a previous panel, both slide for 500 ms, and
		/// `finishAnimation` runs from the incoming panel's Completed handler. Otherwise, it runs
		/// at once. The `ChangeScreen` log entry is written before an animated switch completes.
		/// </summary>
		private void processPanelSwitch(bool animation, bool switchBack)
		{
			OnPanelsSwitching(PreviousPanel, CurrentPanel);

			if (this._curPanel == this._normalFace)
			{
				// A hook for subclasses whenever the normal face comes back; the base does
				// nothing.
				checkAndCreateTrialPanelInst();
			}

			// For a window 400 wide, `outOfView` is (400,0,-400,0): the panel sits one
			// window-width to the right. `reverseOutOfView` places it one width to the left.
			Thickness outOfView = new Thickness(_mainWindow.Width, 0, -_mainWindow.Width, 0);
			Thickness zero = new Thickness();
			Thickness reverseOutOfView = new Thickness(-_mainWindow.Width, 0, _mainWindow.Width, 0);

			LicensePanel oldPanel = _panels.Count > 0 ? _panels.Peek() : null;

			if (null != oldPanel)
				oldPanel.panelSwitching();

			if (null != _curPanel)
				_curPanel.panelSwitching();

			if (animation && null != oldPanel)
			{
				Duration duration = new Duration(TimeSpan.FromMilliseconds(500));
				if (switchBack)
				{
					ThicknessAnimation curAnim = new ThicknessAnimation(reverseOutOfView, zero, duration);
					curAnim.Completed += (s, e) =>
					{
						finishAnimation(switchBack);
					};

					ThicknessAnimation oldAnim = new ThicknessAnimation(zero, outOfView, duration);

					_curPanel.BeginAnimation(LicensePanel.MarginProperty, curAnim);
					oldPanel.BeginAnimation(LicensePanel.MarginProperty, oldAnim);
				}
				else
				{
					// Forward: the new panel enters from the right and the old one leaves to the
					// left. The switch-back branch mirrors this.
					ThicknessAnimation curAnim = new ThicknessAnimation(outOfView, zero, duration);
					curAnim.Completed += (s, e) =>
					{
						finishAnimation(switchBack);
					};

					ThicknessAnimation oldAnim = new ThicknessAnimation(zero, reverseOutOfView, duration);

					_curPanel.BeginAnimation(LicensePanel.MarginProperty, curAnim);
					oldPanel.BeginAnimation(LicensePanel.MarginProperty, oldAnim);
				}
				// Both panels must be visible during the slide; the normal face may have been
				// collapsed by an earlier switch.
				_curPanel.Visibility = Visibility.Visible;
				oldPanel.Visibility = Visibility.Visible;
			}
			else
				finishAnimation(switchBack);

			CEP.log("ChangeScreen", null, new CEPDictionary() { { "PreviousScreen", PreviousPanel }, { "CurrentScreen", CurrentPanel } });
		}

		private void OnPanelsSwitching(LicensePanels currentPanel, LicensePanels newPanel)
		{
			if (null != PanelsSwitching)
				PanelsSwitching(currentPanel, newPanel);
		}

		private void OnPanelsSwitched()
		{
			if (null != PanelsSwitched)
				PanelsSwitched(_curPanel == null ? LicensePanels.None : _curPanel.PanelType);
		}

		/// <summary>
		/// Replaces the history with a fresh `BuyPanel` and switches back to it, so it slides in
		/// from the left. `finishAnimation` then removes and pops the panel that was left, leaving
		/// the stack empty. This `BuyPanel` does not pass through `createPanel`, so it gets no
		/// `TrialUsed` handler and no font recolouring.
		/// </summary>
		public static void switchBackToTryAndBuy()
		{
			Instance._panels.Clear();
			Instance._panels.Push(new BuyPanel());
			Instance.licenseSwitchBackInst();
		}

		public void OnForceLicenseWindowClosed()
		{
			if (null != ForceLicenseWindowClosed)
				ForceLicenseWindowClosed();
		}

		/// <summary>
		/// In tool mode, fonts are recoloured now, for children already in the visual tree. The
		/// `Loaded` handler repeats this once the panel's tree is built.
		/// </summary>
		private LicensePanel createPanel(LicensePanels panelType)
		{
			LicensePanel p = createPanelFromType(panelType);

			if (UseForTools)
			{
				p.Loaded += new RoutedEventHandler(panelLoaded);
				prepareFonts(p);
			}
			return p;
		}


		/// <summary>
		/// Returns null for types not listed, such as `None` and `NormalPanel`.
		/// `licenseSwitchPanelInst` never requests `NormalPanel` here because it uses
		/// `_normalFace`.
		/// </summary>
		public virtual LicensePanel createPanelFromType(LicensePanels panelType)
		{
			LicensePanel p = null;

			switch (panelType)
			{
				case LicensePanels.TryOrBuyPanel:
					p = new BuyPanel();
					// In tool mode, starting a trial counts as acceptance and raises
					// `LicenseAccepted`.
					if (UseForTools)
					{
						((BuyPanel)p).TrialUsed += LicenseViewManagerTrialUsed;
					}
					break;

				case LicensePanels.SignInPanel:
					p = new SignInPanel();
					break;

				case LicensePanels.ActivatePanel:
					p = new ActivatePanel();
					break;

				case LicensePanels.RegisterPanel:
					p = new RegisterPanel();
					break;

				case LicensePanels.ExpiredPanel:
					p = new ExpiredPanel();
					break;

				case LicensePanels.TimeToBuy:
					p = new TimeToBuyPanel();
					break;

				case LicensePanels.ConfirmAccountPanel:
					p = new ConfirmAccountPanel();
					break;

				case LicensePanels.TrialOver:
					p = new TrialOverPanel(false);
					break;

				case LicensePanels.TrialOverFinal:
					p = new TrialOverPanel(true);
					break;
			}
			return p;
		}

		private void LicenseViewManagerTrialUsed()
		{
			OnLicenseAccepted();
		}

		private void panelLoaded(object sender, RoutedEventArgs e)
		{
			prepareFonts(sender as DependencyObject);
		}

		/// <summary>
		/// Walks the visual tree recursively. White text blocks and all radio buttons get black
		/// text; buttons are not descended into, so their content keeps its colours. `Brush` has no
		/// equality operator, so only text using the shared `Brushes.White` instance matches.
		/// </summary>
		private void prepareFonts(DependencyObject obj)
		{
			int childNum = VisualTreeHelper.GetChildrenCount(obj);
			for (int i = 0; i < childNum; ++i)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child is TextBlock)
				{
					TextBlock block = child as TextBlock;
					if (block.Foreground == Brushes.White)
						block.Foreground = Brushes.Black;
				}
				else if (child is RadioButton)
					((RadioButton)child).Foreground = Brushes.Black;
				else if (!(child is Button))
					prepareFonts(child);
			}
		}

		/// <summary>
		/// Reached when a switch is requested before any normal face was supplied.
		/// </summary>
		private void finalizeLicense()
		{
			if (null != _mainWindow)
				_mainWindow.Close();
		}

		/// <summary>
		/// Passing null to `BeginAnimation` drops the animated margin so the local `Margin` value
		/// applies again. Returning to the normal face resets its margin and clears the history.
		/// Any other panel gets a zero margin while the normal face is collapsed. The panel that
		/// was left (the stack top in both directions) is removed from the grid unless it is the
		/// normal face.
		/// </summary>
		private void finishAnimation(bool switchBack)
		{
			if (null != _curPanel)
				_curPanel.BeginAnimation(LicensePanel.MarginProperty, null);

			// Captured before any `Clear`, so the removal below still finds the panel that was
			// left.
			LicensePanel oldPanel = _panels.Count > 0 ? _panels.Peek() : null;

			if (null != oldPanel)
				oldPanel.BeginAnimation(LicensePanel.MarginProperty, null);

			if (null != _normalFace && null != _curPanel)
			{
				if (CurrentPanel == LicensePanels.NormalPanel)
				{
					_normalFace.Margin = new Thickness();
					_panels.Clear();
				}
				else
				{
					_curPanel.Margin = new Thickness();
					_normalFace.Visibility = System.Windows.Visibility.Collapsed;
				}
				_curPanel.panelSwitched();
			}

			if (oldPanel != _normalFace && null != oldPanel)
				_mainGrid.Children.Remove(oldPanel);

			// On a switch back, the top is the panel just left, pushed by `licenseSwitchBackInst`.
			// It is dropped so the history shrinks by one. After a `Clear`, nothing is popped.
			if (switchBack && 0 < _panels.Count)
				_panels.Pop();
			OnPanelsSwitched();
		}

		/// <summary>
		/// Logs the click with its location and the days left, opens the buy link through the
		/// shell, then runs the optional `BuyButtonAction` callback.
		/// </summary>
		internal static void licenseBuyAction(LicensePanels licensePanel)
		{
			CEP.log(CEP.Actions.BuyClicked, new CEPDictionary() { { "Location", licensePanel }, { "DaysLeft", LicenseManager.DaysLeft() } }, null);
			Process.Start(Links.getBuyLink());

            if (BuyButtonAction != null)
            {
                BuyButtonAction.Invoke();
            }
		}

		public static ImageSource backButton
		{
			get
			{
				// Loaded once from the pack resource and cached on the instance.
				if (null == Instance._backButton)
				{
					Instance._backButton = new BitmapImage(new Uri("pack://application:,,,/ToolboxCommon;component/Resources/backBlack.ico"));
				}
				return Instance._backButton;
			}
		}

		public static void showPopupMenu()
		{
			Instance.showPopupMenuInst();
		}

		protected virtual void showPopupMenuInst()
		{
		}

		/// <summary>
		/// Returns null once the renew URL has been started. A `PbxException` is logged and
		/// returned as a `Result` with its code; other exceptions propagate.
		/// </summary>
		public static Result? launchRenewUrl()
		{
			try
			{
				string url = LicenseManager.License.GetRenewUrl();
				Instance.processRenewAddress(url);
			}
			catch (PbxException ex)
			{
				Logging.PTLog("{0}: {1}", ex.Message, ex.DetailedMessage);
				return new Result(ex.Code);
			}
			return null;
		}

		private void processRenewAddress(string url = null)
		{
			// Falls back to the default renew URL when the license returns none or an empty one.
			if (string.IsNullOrEmpty(url)) url = Strings.license_defaultRenewUrl;
			Process.Start(url);
		}

		public static void checkAndCreateTrialPanel()
		{
			Instance.checkAndCreateTrialPanelInst();
		}

		protected virtual void checkAndCreateTrialPanelInst()
		{
		}

		/// <summary>
		/// Shows Facebook sign-in in its own 420-wide window and hides the main window.
		/// `authWindowClosed` shows the main window again.
		/// </summary>
		public virtual void authorizeThroughFacebook()
		{
			FacebookAuthPanel fbAuth = new FacebookAuthPanel();
			fbAuth.OnCompleted += fbAuthCompleted;
			fbAuth.OnErrorOccured += fbOnErrorOccured;
			_authorizeWindow = prepareAuthWindow(420, fbAuth);
			_mainWindow.Hide();
		}

		/// <summary>
		/// The new window matches the main window's top and height and is centred horizontally on
		/// it. For example, with Left 100 and Width 600, a 420-wide window gets Left 100 + (600 −
		/// 420) / 2 = 190.
		/// </summary>
		private Window prepareAuthWindow(int width, UserControl content)
		{
			LicenseWindow wnd = new LicenseWindow();
			wnd.NormalFace.Content = content;

			wnd.Top = _mainWindow.Top;
			wnd.Height = _mainWindow.Height;
			wnd.Width = width;
			wnd.Left = _mainWindow.Left + (_mainWindow.Width - wnd.Width) / 2;

			wnd.Icon = _mainWindow.Icon;

			wnd.Show();
			wnd.Closed += authWindowClosed;
			return wnd;
		}

		protected virtual void fbOnErrorOccured(int fbErrorCode, string errDescription)
		{
			closeAuthorizeWindow();
			showAuthError(Strings.license_facebookError, errDescription);
		}

		/// <summary>
		/// Closing is queued on the dispatcher, so callbacks from other threads can call this. The
		/// close raises `authWindowClosed`, which shows the main window and re-evaluates the panels
		/// after the caller's own switch has run.
		/// </summary>
		public virtual void closeAuthorizeWindow(bool showWindow = true)
		{
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				closeAuthorizeWindowDisp();
			}));
		}

		private void closeAuthorizeWindowDisp()
		{
			if (null != _authorizeWindow)
			{
				_authorizeWindow.Close();
				_authorizeWindow = null;
			}
		}

		public bool isAuthorizeWindowShown
		{
			get
			{
				return null != _authorizeWindow;
			}
		}

		public void showAuthorizeWindowIfPresent()
		{
			if (null != _authorizeWindow)
			{
				_authorizeWindow.Show();
				_authorizeWindow.Activate();
			}
		}

		public virtual void backFromAuthorizeWindow()
		{
			closeAuthorizeWindow();
		}

		public virtual void authorizeThroughGoogle()
		{
			GoogleAuthPanel googleAuth = new GoogleAuthPanel();
			googleAuth.OnCompleted += googleAuthComleted;
			googleAuth.OnErrorOccured += googleOnErrorOccured;
			_authorizeWindow = prepareAuthWindow(480, googleAuth);
			_mainWindow.Hide();
		}

		/// <summary>
		/// Switches to sign-in with a progress indicator, then moves the work to a new thread,
		/// because `processGDPRGoogle` blocks on `tokenTask.Result` and on account calls.
		/// </summary>
		protected virtual void googleAuthComleted(Task<string[]> tokenTask, Func<GoogleAuthPanel.StatusInfo> getStatusMethod)
		{
			closeAuthorizeWindow();
			showSignInPanel();
			var signInPage = getCurrent<SignInPanel>();
			signInPage.showThrobber(true);
			(new System.Threading.Thread((x) =>
			{
				processGDPRGoogle(tokenTask, getStatusMethod);
			})).Start();
		}

		/// <summary>
		/// Runs off the UI thread; every UI change is posted through the dispatcher. Element 0 of
		/// the token array is the token and element 1 the refresh token. For an existing account,
		/// it signs in with the token and fetches a consent URL only if consent exists. For a new
		/// account, it only fetches the consent URL. A URL opens the GDPR page; no URL finishes
		/// sign-in on this thread.
		/// </summary>
		private void processGDPRGoogle(Task<string[]> tokenTask, Func<GoogleAuthPanel.StatusInfo> getStatusMethod)
		{
			var statusInfo = getStatusMethod();

			var tokensData = tokenTask.Result;
			var token = tokensData == null ? null : tokensData[0];
			var refreshToken = tokensData == null ? null : tokensData[1];

			if (token != null && statusInfo.isOk == true)
			{
				Result res = LicenseManager.Account.IsExists(refreshToken, out var exists);
				if(!res.IsSuccess())
				{
					showErrorInSignIn(res);
					return;
				}
				else
				{
					string url = null;
					string consentId = null;
					bool consentExists = false;

					if(exists)
					{
						res = LicenseManager.Account.AuthWithGoogleToken(token, consentId, out consentExists);
						if (consentExists)
							res = LicenseManager.Account.GetConsentUrl(true, out url, out consentId);
					}
					else
					{

						res = LicenseManager.Account.GetConsentUrl(false, out url, out consentId);
					}
					if (res.IsSuccess())
					{
						if (null != url)
						{
							Application.Current.Dispatcher.BeginInvoke((Action)(delegate ()
							{
								var wnd = GDPRPage.show(url);
								wnd.UserAction += (GDPRPage.States state) =>
								{
									gdprPageUserAction(state, exists, token, consentId);
								};
								// If the GDPR page fails, an existing account still finishes
								// sign-in. A new account stops, and the reason chooses the error
								// text.
								wnd.RequestFailed += (GDPRPage.FailReason reason) =>
								{
									if(exists)
										acceptGoogleAccount(token, consentId);
									else
									{
										var signInPage = getCurrent<SignInPanel>();
										signInPage.showThrobber(false);
										switch (reason)
										{
											case GDPRPage.FailReason.CanNotShow:
												signInPage.setErrorText(LicenseStrings.GDPR_SHOW_FAILED);
												break;
											case GDPRPage.FailReason.CanNotAccept:
												signInPage.setErrorText(LicenseStrings.GDPR_ACCEPT_FALIED);
												break;
										}
									}
								};
							}), DispatcherPriority.Normal);
						}
						else
						{
							finalizeGoodleSignIn(token, consentId);
						}
					}
					else
						showErrorInSignIn(res);
				}
			}
			else
			{
				// A status that is OK but carries no token ends with an empty error text.
				showErrorInSignIn(statusInfo.isOk ? "" : statusInfo.StatusDescription);
			}
		}

		/// <summary>
		/// Existing accounts proceed whatever the user chose. New accounts proceed only on
		/// `Accepted`; otherwise the progress indicator is hidden.
		/// </summary>
		private void gdprPageUserAction(GDPRPage.States state, bool exists, string token, string consentId)
		{
			if (exists)
				acceptGoogleAccount(token, consentId);
			else if (state == GDPRPage.States.Accepted)
			{
				acceptGoogleAccount(token, consentId);
			}
			else
			{
				var signInPage = getCurrent<SignInPanel>();
				if (signInPage != null)
					signInPage.showThrobber(false);
			}
		}

		/// <summary>
		/// If the account is already signed in (for example, by the earlier token sign-in), success
		/// is reported directly on the UI thread. Otherwise, sign-in runs on a new thread and its
		/// result is posted back.
		/// </summary>
		private void acceptGoogleAccount(string token, string consentId)
		{
			if (LicenseManager.Account.IsSignedIn())
			{
				Application.Current.Dispatcher.BeginInvoke((Action)(() =>
				{
					googleAuthCompleted(new Result(ErrorCodes.PBX_ERR_SUCCESS));
				}), System.Windows.Threading.DispatcherPriority.Normal);
				return;
			}
			(new System.Threading.Thread((Object o) =>
			{
				finalizeGoodleSignIn(token, consentId);
			})).Start();
		}

		private void finalizeGoodleSignIn(string token, string consentId)
		{
			bool res = false;
			var result = LicenseManager.Account.AuthWithGoogleToken(token, consentId, out res);
			Application.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				googleAuthCompleted(result);
			}), DispatcherPriority.Normal);
		}

		private void showErrorInSignIn(Result res)
		{
			showErrorInSignIn(res.Message);
		}

		private void showErrorInSignIn(string errString)
		{
			Application.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				showAuthError(errString);
			}), DispatcherPriority.Normal);
		}

		protected virtual void showSignInPanel()
		{

		}

		protected virtual void googleOnErrorOccured(string error)
		{
			closeAuthorizeWindow();
			showAuthError(Strings.license_googleError, error);
		}

		/// <summary>
		/// Unless the result is a confirmation error, switches back. `getCurrent` then already
		/// returns the panel being returned to: an `ActivatePanel` is flagged to activate when the
		/// switch completes, and a `TrialOverPanel` leads on to the normal panel.
		/// </summary>
		protected virtual void googleAuthCompleted(Result result)
		{
			closeAuthorizeWindow();
			if(isSocialConfirmError(result))
			{
				ShowConfirmAccountError(Strings.license_signIn_google, Strings.license_googleAccConfirm);
			}
			else
			{
				licenseSwitchBack();
				ActivatePanel activatePanel = getCurrent<ActivatePanel>();
				if (activatePanel != null)
				{
					activatePanel.activateOnSwitch = true;
				}
				else if (getCurrent<TrialOverPanel>() != null)
				{
					licenseSwitchPanel(LicensePanels.NormalPanel);
				}
			}
		}

		/// <summary>
		/// Like the Google handler, but it switches back only on success. A failure is shown on the
		/// sign-in panel, which is assumed to be current.
		/// </summary>
		protected virtual void fbAuthCompleted(Result result)
		{
			closeAuthorizeWindow();
			if (isSocialConfirmError(result))
			{
				ShowConfirmAccountError(Strings.license_signIn_fb, Strings.license_fbAccConfirm);
			}
			else
			{
				var signInPanel = _curPanel as SignInPanel;
				if (result.IsSuccess())
				{
					licenseSwitchBack();
					ActivatePanel activatePanel = getCurrent<ActivatePanel>();
					if (activatePanel != null)
						activatePanel.activateOnSwitch = true;
					else if (getCurrent<TrialOverPanel>() != null)
					{
						licenseSwitchPanel(LicensePanels.NormalPanel);
					}
				}
				else
					signInPanel.showError(result);
			}
		}

		/// <summary>
		/// Compares the message returned by `GetMessage(false)` with two string constants; a null
		/// message is never a match.
		/// </summary>
		public static bool isSocialConfirmError(Result result)
		{
			string code = result.GetMessage(false);
			return code != null && (code == LicenseStrings.PBX_ERR_WEB_PORTAL_SOCIAL_CONFIRM_EMAIL_SENT_L
				|| code == LicenseStrings.PBX_ERR_WEB_PORTAL_SOCIAL_UNCONFIRMED_ACCOUNT_L);
		}

		/// <summary>
		/// Restores the main window, then refreshes the heartbeat and the panels with animation.
		/// </summary>
		private void authWindowClosed(object sender, EventArgs e)
		{
			_authorizeWindow = null;
			_mainWindow.Show();
			updateHeartBeat();
			updateLicensePanelsInst(false);
		}

		/// <summary>
		/// Switches to the confirm-account panel, then fills its title and text; this relies on the
		/// switch leaving that panel current.
		/// </summary>
		protected void ShowConfirmAccountError(String title, String errorText)
		{
			licenseSwitchPanelInst(LicensePanels.ConfirmAccountPanel);
			var confirmPanel = _curPanel as ConfirmAccountPanel;
			confirmPanel.setTitle(title);
			confirmPanel.setErrorText(errorText);
		}

		/// <summary>
		/// The description is used as a format string with `args`. The current panel must be a
		/// `SignInPanel`.
		/// </summary>
		protected void showAuthError(string errDescription, params object[] args)
		{
			var signInPanel = _curPanel as SignInPanel;
			signInPanel.setErrorText(string.Format(errDescription, args));
		}

		/// <summary>
		/// Starts the agent either with the license-check parameter or, when an error is given,
		/// with the renew-error parameter and the numeric error code. It then calls the supplied
		/// action, or shuts the application down if there is none.
		/// </summary>
		public static void runAgent(Action shutdownActoin = null, Result? renewError = null)
		{
			using (RegistryKey uuidKey = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
			{
				if (null == renewError)
					Utils.runToolboxComponent(Defines.AgentExeName, Defines.AgentCheckLicenseParam);
				else
					Utils.runToolboxComponent(Defines.AgentExeName, Defines.AgentShowRenewErrorParam, renewError.Value.Code.ToString());
			}

			if (null != shutdownActoin)
				shutdownActoin();
			else
				Application.Current.Shutdown();
		}

		public static void DestroyMainWindow()
		{
			if (null != Instance._mainWindow)
			{
				Instance._mainWindow.Close();
				Instance._mainWindow = null;
			}
		}

		public static void licenseSwitchBack()
		{
			Instance.licenseSwitchBackInst();
		}

		/// <summary>
		/// Swaps the stack top with the current panel; the stack must not be empty. The panel
		/// returned to was removed from the grid when it was left, so it is added back.
		/// </summary>
		protected void licenseSwitchBackInst()
		{
			LicensePanel pan = _panels.Pop();
			_panels.Push(_curPanel);

			_curPanel = pan;

			if (_curPanel != _normalFace && !_mainGrid.Children.Contains(_curPanel))
				_mainGrid.Children.Add(_curPanel);

			processPanelSwitch(true, true);
		}

		/// <summary>
		/// Refreshes the heartbeat before raising `LicenseAccepted`.
		/// </summary>
		public virtual void OnLicenseAccepted()
		{
			updateHeartBeat();

			if (null != LicenseAccepted)
				LicenseAccepted();
		}

		/// <summary>
		/// Re-evaluates the panels first, so the email goes into whichever sign-in panel is current
		/// afterwards; the email is also stored in preferences.
		/// </summary>
		internal void setupEmail(string email)
		{
			updateLicensePanelsInst();
			LicenseManager.Prefs.LicLastUsedEmail = email;
			var signIn = _curPanel as SignInPanel;
			if (signIn != null)
				signIn.setEmail(email);
		}

		internal static void showSignInError(Result res)
		{
			Instance.licenseSwitchPanelInst(LicensePanels.SignInPanel);
			var signIn = Instance._curPanel as SignInPanel;
			if (signIn != null)
				signIn.showError(res);
		}

		/// <summary>
		/// Brings the main window forward. A failure shows the sign-in panel with the error; a
		/// success re-evaluates the panels.
		/// </summary>
		internal static void processSignInResult(Result res)
		{
			activateWindowIfExists();
			if (res.IsFailed())
			{
				showSignInError(res);
			}
			else
			{
				Instance.updateLicensePanelsInst();
			}
		}

		/// <summary>
		/// Queued on the dispatcher and skipped when no WPF `Application` object exists.
		/// </summary>
		public static void updateHeartBeat()
		{
			if (!LicenseManager.License.IsLicenseFromPD() && null != Application.Current)
				Application.Current.Dispatcher.BeginInvoke((Action)(() => { Instance.updateHeartBeatState(); }), DispatcherPriority.Normal);
		}

		/// <summary>
		/// The timer runs only while the license is valid.
		/// </summary>
		protected virtual void updateHeartBeatState()
		{
			if (!LicenseManager.License.IsLicenseFromPD())
			{
				if (LicenseManager.License.IsValid())
					_heartBeatTimer.Start();
				else
					_heartBeatTimer.Stop();
			}
		}

		/// <summary>
		/// True once `setupViews` has supplied a main window.
		/// </summary>
		protected virtual bool IsInitied()
		{
			return null != _mainWindow;
		}

		private void heartBeatTimerTick(object sender, EventArgs e)
		{
			if (!LicenseManager.License.IsLicenseFromPD())
			{
				processLicenseTimer();
			}
		}

		/// <summary>
		/// After the first short tick, switches to hourly ticks. It acts only when no panel or the
		/// normal face is shown. A renewal runs when the next date has passed, or on every tick if
		/// the heartbeat preference is nonzero. It then handles expiry and the main date.
		/// </summary>
		public virtual void processLicenseTimer()
		{
			if (LicenseManager.License.IsLicenseFromPD())
				return;

			if (_heartBeatTimer.Interval == _heartBeatTimerIntervalInitial)
			{
				_heartBeatTimer.Interval = _heartBeatTimerInterval;
				Logging.PTLog("Set heartbeat interval {0} seconds", _heartBeatTimer.Interval);
			}

			if (null == _curPanel || _curPanel == _normalFace)
			{
				Logging.PTLogExt("+++ check timer: date={0}, mainDate={1}, gracePeriod={2}, expiration={3}", DateTime.UtcNow, LicenseManager.License.GetMainPeriodEndDate(), LicenseManager.License.GetGracePeriodEndDate(), LicenseManager.License.GetExpirationDate());
				Logging.PTLogExt("                 valid={0}, reached={1}, trial={2}, renewable={3}", LicenseManager.License.IsValid(), LicenseManager.License.mainDateReached(), LicenseManager.License.IsTrial(), LicenseManager.License.isAutoRenewable());

				DateTime now = DateTime.UtcNow;
				if (now > _nextHeartBeatDate || (LicenseManager.Prefs.HeartBeatIntervalSecs != 0))
				{
					string consentId;
					if (LicenseManager.Account.IsSignedIn())
					{
						LicenseManager.Account.GetConsentUrl(false, out string url, out consentId);
						if (url != null)
						{
							Application.Current.Dispatcher.BeginInvoke((Action)(() => 
							{
								GDPRPage.show(url);
							}), DispatcherPriority.Normal);
						}
						// For a signed-in user, the next date becomes now plus the spacing, 7 days
						// by default. For non-trial licenses, the renewal below replaces it.
						_nextHeartBeatDate = LicenseManager.Prefs.HeartBeatNextDate = now + _heartBeatInterval;
					}
					if (!LicenseManager.License.IsTrial())
					{
						Result res = LicenseManager.License.Renew();
						Logging.PTLogExt("--- After renew: date={0}, mainDate={1}, gracePeriod={2}, expiration={3}", DateTime.UtcNow, LicenseManager.License.GetMainPeriodEndDate(), LicenseManager.License.GetGracePeriodEndDate(), LicenseManager.License.GetExpirationDate());
						Logging.PTLogExt("                 valid={0}, reached={1}, trial={2}, renewable={3}", LicenseManager.License.IsValid(), LicenseManager.License.mainDateReached(), LicenseManager.License.IsTrial(), LicenseManager.License.isAutoRenewable());

						// we have heartbeat error result
						if (res.IsFailed() && res.Code == ErrorCodes.PBX_ERR_WEB_PORTAL_LIC_WAS_DEACTIVATED)
						{
							// Deactivation is kept for the expired panel, reported, and the timer
							// is stopped so no more renewals run.
							_heartBeatResult = res;
							showHeartBeatErrorInst(res);
							_heartBeatTimer.Stop();
						}
						else
						{
							// Other results, including other failures, go to the notifications,
							// which choose the next heartbeat date.
							LicenseNotifications.process(res.IsFailed(), _heartBeatInterval);
							_nextHeartBeatDate = LicenseManager.Prefs.HeartBeatNextDate = (DateTime)LicenseNotifications.NextDateToShow;
						}
					}
					Logging.PTLogExt("Next heartbeat date {0}", _nextHeartBeatDate);
				}
				
				// The base handling starts a new process of the entry executable; the current
				// process keeps running.
				if (LicenseManager.IsExpired)
				{
					processLicenseExpired();
				}

				// The expired panel is shown once; later ticks see it current and skip the switch.
				// Since ticks act only on the normal face, this also stops further heartbeats
				// until the user leaves it.
				if ((LicenseManager.IsExpired || LicenseManager.License.mainDateReached()) && CurrentPanel != LicensePanels.ExpiredPanel)
				{
					licenseSwitchPanel(LicensePanels.ExpiredPanel);
				}
			}
		}

		protected virtual void processLicenseExpired()
		{
			rerunForLicenseCheck();
		}

		private void rerunForLicenseCheck()
		{
			string location = System.Reflection.Assembly.GetEntryAssembly().Location;
			Process.Start(location);
		}

		public static void showHeartBeatError(Result result)
		{
			Instance.showHeartBeatErrorInst(result);
		}

		/// <summary>
		/// The base handling launches the agent with the error code and shuts the application down.
		/// </summary>
		protected virtual void showHeartBeatErrorInst(Result result)
		{
			runAgent(null, result);
		}
		
		public static bool useTrial()
		{
			return Instance.useTrialInst();
		}

		/// <summary>
		/// Returns false and shows time-to-buy when the trial has expired; otherwise, it allows the
		/// trial.
		/// </summary>
		protected virtual bool useTrialInst()
		{
			if (LicenseManager.License.IsTrialExpired())
			{
				licenseSwitchPanelInst(LicensePanels.TimeToBuy);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads `_instance` directly, so it relies on the singleton having already been created.
		/// </summary>
		public static void activateWindowIfExists()
		{
			_instance.activateMainWindow();
		}

		protected virtual void activateMainWindow()
		{
			if (null != MainWindow)
			{
				MainWindow.Show();
				MainWindow.Activate();
			}
		}

		/// <summary>
		/// Switches without animation through try-or-buy to activation, so going back from
		/// activation lands on the buy panel. It then hands the key and optional uuid to the
		/// activation panel. If try-or-buy is already current, the first call does nothing.
		/// </summary>
		public static void forceActivate(string key, string uuid = null)
		{
			LicenseViewManager.licenseSwitchPanel(LicensePanels.TryOrBuyPanel, false);
			LicenseViewManager.licenseSwitchPanel(LicensePanels.ActivatePanel, false);
			var ac = getCurrent<ActivatePanel>();
			ac.forceActivate(key, uuid);
		}

	}
}
