using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using Agent.Overlays;
using Agent.SendTechnicalData;
using Agent.ToolSupport;
using Agent.UI;
using Agent.Views;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent
{
	/// <summary>
	/// The agent's window, the hub of the agent: it starts the tools' list and server, the views,
	/// the tray icon, the suggestions, the updater and the global shortcuts, and shows and hides
	/// itself over the notification area (or from the taskbar).
	/// </summary>
	public partial class MainWindow : Window
	{
		private static AgentContextMenu _ctxMenu;
		private AgentTrayIcon _trayIcon;
		private bool _quitting;

		/// <summary>
		/// The agent's popup menu (the options button and the tray icon open it).
		/// </summary>
		internal static AgentContextMenu CtxMenu => _ctxMenu ?? (_ctxMenu = new AgentContextMenu());

		internal static bool InResize { get; private set; }

		internal HwndSource HSource { get; private set; }
		internal IntPtr Handle => HSource?.Handle ?? IntPtr.Zero;
		internal bool IsShown { get; private set; }

		public MainWindow()
		{
			InitializeComponent();
			ToolsCenter.init();
			ViewsManager.init();
			Loaded += onLoaded;
		}

		/// <summary>
		/// The working area of the primary screen in device pixels (the DWM transitions' units).
		/// </summary>
		internal static Rect getScaledWorkingRect()
		{
			var area = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
			return new Rect(area.X, area.Y, area.Width, area.Height);
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			HSource = (HwndSource)PresentationSource.FromVisual(this);
			HSource.AddHook(wndProc);

			ToolsCenter.run();
			if (!ToolsCenter.HasTools)
				ToolsCenter.loadToolsInfos(true);
			else
			{
				// The cached list shows at once; the exes are read again in the background.
				GeneralPanel.updateThrobber(true);
				ToolsCenter.readActualToolInfo();
			}
			MainView.prepareToolsButtons();

			ToolSupportCenter.init();
			ToolSupportCenter.mainWindowCreated(HSource);
			UpdaterCheck.scheduleSilentCheckForUpdates();
			ToolsUtils.checkToolsRunningState(ToolsCenter.Tools);
			Shortcuts.register();

			_trayIcon = new AgentTrayIcon("pack://application:,,,/Images/appIcon.ico", ToolboxCommon.Properties.Strings.tbCaption, false);
			setupIconPlacement();
			ViewsManager.updatePanels(true);
		}

		private void onLoaded(object sender, RoutedEventArgs e)
		{
			if (App.CommandLineArgs.Contains(Defines.AgentSilentStartParam))
				hidePanel(true);
			else
				showPanel(true);

			handleFirstInstanceArgs(App.CommandLineArgs);

			if (App.Prefs.TutorialShown < 1)
				Overlay.showBanner(OverlayPanels.PresentationView);
			else if (App.IsUpgradedVersion)
				Overlay.showBanner(OverlayPanels.WhatsNewView);
			UIHelpers.performActionByArgs(App.CommandLineArgs.ToArray());
		}

		/// <summary>
		/// The agent started by a tool (it was not running) gets the requests a running agent gets
		/// from a second instance: a renew error, the preferences, about, the account, a licence
		/// or reinstall check, the tools' search, a tool that may not start.
		/// </summary>
		private void handleFirstInstanceArgs(IList<string> args)
		{
			var renewError = App.checkRenewError();
			if (renewError.IsFailed())
				ViewsManager.showRenewError(renewError);
			else if (args.Contains(Defines.AgentShowPrefenecesParam))
				showPrerencesPanel();
			else if (args.Contains(Defines.AgentShowAboutParam))
				showAbout(true);
			else if (args.Contains(Defines.AgentShowAccountLicenses))
			{
				showAccountLicensesPanel();
				showPanel(true);
			}
			else if (args.Contains(Defines.AgentCheckLicenseParam))
				checkLicenseAndShowPanel(true);
			else if (args.Contains(Defines.AgentCheckReinstallParam))
				checkReinstallNeeded();
			else if (args.Contains(Defines.AgentSearchForToolsPrm))
			{
				showPanel(true);
				MainView.showSearchBar();
			}
			else if (args.Contains(Defines.AgentToolForbiddenParam))
			{
				// 019's Utils.checkIsToolForbidden starts the agent so; the tool's ID follows the flag.
				int index = args.IndexOf(Defines.AgentToolForbiddenParam);
				showForbiddenToolPanel(index < args.Count - 1 ? args[index + 1] : null, false);
			}
		}

		private IntPtr wndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == (int)Win32Message.WM_HOTKEY)
			{
				Shortcuts.onHotKey(wParam.ToInt32());
				handled = true;
			}
			return IntPtr.Zero;
		}

		#region Show and hide

		/// <summary>
		/// Shows the panel over the notification area, in the corner of the working area.
		/// </summary>
		internal void showPanel(bool forceNoAnimation = false)
		{
			Rect work = SystemParameters.WorkArea;
			Left = work.Right - Width;
			Top = work.Bottom - Height;
			if (WindowState == WindowState.Minimized)
				WindowState = WindowState.Normal;
			bool wasShown = IsShown;
			IsShown = true;
			Show();
			if (!wasShown && !forceNoAnimation)
				WindowTweaks.showWindowAnimated(Handle, WindowTweaks.AnimationTargets.ToTop);
			else if (WindowTweaks.isCloakedWindow(Handle))
				WindowTweaks.uncloakWindow(Handle); // hidden with the animation, which cloaks it
			MainView.selectAppropriateViewOnShow();
			ViewsManager.onAgentPanelShown();
			ToolSupportCenter.panelShow();
			if (!wasShown)
				ToolsUtils.checkToolsRunningState(ToolsCenter.Tools);
			bringBackToFocus(false);
		}

		/// <summary>
		/// Hides the panel; with the taskbar icon the window is minimized so the icon stays.
		/// </summary>
		internal void hidePanel(bool forceNoAnimation = false)
		{
			if (!IsShown && IsVisible == false)
				return;
			IsShown = false;
			MainView.closeSearch(true);
			ToolSupportCenter.panelHide();
			if (App.Prefs.IconPlacement == AgentPreferences.IconPlacements.InTaskBar)
			{
				WindowState = WindowState.Minimized;
				return;
			}
			if (!forceNoAnimation && Handle != IntPtr.Zero)
				WindowTweaks.hideWindowAnimated(Handle, WindowTweaks.AnimationTargets.ToBottom);
			Hide();
		}

		internal void bringBackToFocus(bool forceNoAnimation = false)
		{
			if (!IsShown)
				return;
			Activate();
			Focus();
		}

		/// <summary>
		/// A tool asked for the agent (ActivatePacket): it is shown and brought to the front.
		/// </summary>
		internal void focusAndActivate(bool activate)
		{
			if (activate)
				forceActivate();
		}

		internal void forceActivate()
		{
			showPanel(true);
			Activate();
		}

		/// <summary>
		/// An auxiliary window of the agent opened: the panel steps aside as the window asks.
		/// </summary>
		internal void onAuxWindowShow(AgentAuxWindow window)
		{
			if (window.HideMainWindow == AgentAuxWindow.HideReasons.Always ||
				(window.HideMainWindow == AgentAuxWindow.HideReasons.HasTaskbarIcon && App.Prefs.IconPlacement == AgentPreferences.IconPlacements.InTaskBar))
				hidePanel(true);
		}

		internal void onSecondInstance()
		{
			if (WindowState == WindowState.Minimized)
				WindowState = WindowState.Normal;
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!_quitting)
			{
				// Closing the window only hides the agent; Quit ends it.
				e.Cancel = true;
				hidePanel();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			Shortcuts.unregister();
			ToolSupportCenter.mainWindowClosing(HSource);
			ToolsCenter.stopReadActualInfo();
			ToolsCenter.stop();
			ToolsCenter.saveToolsCache();
			removeTrayIcon();
		}

		internal void quit()
		{
			_quitting = true;
			Close();
			Application.Current.Shutdown();
		}

		#endregion

		#region Menu and tray

		internal void showPopupMenu()
		{
			CtxMenu.update();
			CtxMenu.PlacementTarget = this;
			CtxMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
			CtxMenu.IsOpen = true;
		}

		internal void removeTrayIcon()
		{
			_trayIcon?.Dispose();
			_trayIcon = null;
		}

		internal void recreateTrayMenu()
		{
			CtxMenu.update();
		}

		/// <summary>
		/// The agent lives in the notification area (tray icon, the panel hides when left) or on the
		/// taskbar (a taskbar button, the window minimizes).
		/// </summary>
		internal void setupIconPlacement()
		{
			bool inTaskbar = App.Prefs.IconPlacement == AgentPreferences.IconPlacements.InTaskBar;
			ShowInTaskbar = inTaskbar;
			if (_trayIcon != null)
				_trayIcon.Visible = !inTaskbar;
		}

		#endregion

		#region Panels

		internal void showPrerencesPanel()
		{
			ViewsManager.switchPanel(LicensePanels.Preferences);
			showPanel(true);
		}

		internal void showAbout(bool forceNoAnimation)
		{
			ViewsManager.switchPanel(LicensePanels.AboutPanel, forceNoAnimation);
			showPanel(true);
		}

		internal void showAccountLicensesPanel()
		{
			ViewsManager.switchPanel(LicenseManager.Account.IsSignedIn() ? LicensePanels.SubscriptionsList : LicensePanels.SignInPanel);
		}

		internal void showShareReferralWindow()
		{
			ShareReferralWindow.show(ReferralShownFrom.Menu);
		}

		/// <summary>
		/// A tool refused to start (not allowed by the machine's tool set, or not in the licence's
		/// pack): the errors panel tells why.
		/// </summary>
		internal void showForbiddenToolPanel(string toolID, bool notInPack)
		{
			var panel = ViewsManager.switchPanel(LicensePanels.Errors) as ToolboxErrorsPanel;
			var tool = ToolsCenter.Tools.FirstOrDefault(x => x.toolID == toolID);
			if (panel != null && tool != null)
				panel.setToolData(tool, notInPack);
			showPanel(true);
		}

		internal void viewPanelsSwitching(ViewPanel current, ViewPanel previous)
		{
			// Overlays belong to the tools' view.
			if (current != normalAgentFace)
				Overlay.hide(false);
		}

		internal void viewPanelsSwitched(ViewPanel current, ViewPanel previous)
		{
			recreateTrayMenu();
		}

		#endregion

		#region Licence

		internal void checkLicenseAndShowPanel(bool forceNoAnimation)
		{
			if (ToolsUtils.checkLicenseExpired(null, forceNoAnimation))
				showPanel(true);
		}

		internal void checkReinstallNeeded()
		{
			if (Utils.isReinstallNeeded())
			{
				(ViewsManager.switchPanel(LicensePanels.Errors) as ToolboxErrorsPanel)?.showReinstallNeeded();
				showPanel(true);
			}
		}

		internal void updateLicensePanels()
		{
			ViewsManager.updatePanels();
			ToolsUtils.updateToolsButtonsLicenseStates();
			recreateTrayMenu();
		}

		internal void signOut()
		{
			LicenseManager.Account.Signout(LicenseManager.License);
			ToolSupportCenter.onSignOut();
			updateLicensePanels();
		}

		#endregion

		#region Tools

		internal void sendTechnicalData()
		{
			var report = new ProblemReport(ProblemReport.Type.Manual);
			var wnd = new ReportMainWindow();
			wnd.ActionFinished += (result, rep) =>
			{
				if (result != ReportPrepareResult.Completed)
					return;
				if (rep.Result.IsSuccess)
					new ReportFinalWindow().showReportResults(rep);
				else
					ToolboxCommon.Controls.MsgBox.showModal(rep.Result.Message, Properties.Strings.toolName, ToolboxCommon.Controls.MsgBoxButton.OK, ToolboxCommon.Controls.MsgBoxImage.Error);
			};
			wnd.sendReport(report, "", App.Prefs.ProblemReportSendScreenshot);
		}

		/// <summary>
		/// Drag of a tool's icon over the agent: the views tell what a drop would do, and on the drop
		/// the tool is added to or removed from the dashboard.
		/// </summary>
		internal DragAction processDragInfo(DragState state, Point screenPt, ToolInfo tool)
		{
			DragAction action = MainView.Instance.processDragInfo(state, screenPt, tool);
			if (state == DragState.Finish)
			{
				if (action == DragAction.AddToFavs)
					ToolsUtils.addToDashboard(tool);
				else if (action == DragAction.Remove)
					ToolsUtils.removeFromDashboard(tool);
			}
			if (state == DragState.Finish || state == DragState.Cancel)
				DashboardView.Instance.processDragInfo(DragState.Cancel, screenPt, tool);
			switch (action)
			{
				case DragAction.AddToFavs:
					return DragAction.WillAdd;
				case DragAction.Remove:
					return DragAction.WillRemove;
				default:
					return action;
			}
		}

		/// <summary>
		/// A tool forced its state (it was started or changed outside the agent): it goes to the
		/// top of the recents.
		/// </summary>
		internal void forcedStateActions(ToolInfo tool)
		{
			ToolsUtils.addToRecent(tool);
		}

		internal void finalizeReadActualToolInfo()
		{
			GeneralPanel.updateThrobber(false);
			ToolsCenter.prepareNewToolsList();
			ToolsCenter.saveToolsCache();
			Shortcuts.register();
		}

		internal void deactivateAllTools()
		{
			ToolsCenter.deactivateAllTools();
		}

		#endregion

		/// <summary>
		/// Typing anywhere in the tools' view searches; arrows and Return go to the list shown.
		/// </summary>
		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			base.OnTextInput(e);
			if (ViewsManager.CurrentPanel == normalAgentFace)
				MainView.Instance.onTextInput(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (ViewsManager.CurrentPanel == normalAgentFace)
				MainView.Instance.onKeyDown(e);
		}

		private void overlayMouseDown(object sender, MouseButtonEventArgs e)
		{
			Overlay.onOverlayClick(e);
		}
	}
}
