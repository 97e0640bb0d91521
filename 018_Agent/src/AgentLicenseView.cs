/*
 * Agent-specific license view manager that turns license events into main-window actions:
 * switching license panels, hiding the main window while a Facebook or Google sign-in window is
 * open and showing it again afterwards, and deactivating tools when the license is invalid or
 * expired. A single shared instance lives in the base class's _instance, set by the constructor
 * and created on demand by init, and static members such as Instance and updateTrialPanel reach it
 * there. A heartbeat result stored through setupHeartBeatResut decides where an accepted license
 * leads. For trial licenses a TrialPanel is created lazily inside the normal face grid and removed
 * when the license is no longer a trial.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ToolboxCommon.License;
using ToolboxCommon.LicenseViews;
using Agent.License;
using System.Windows.Threading;

namespace Agent
{
    public class AgentLicenseView : LicenseViewManager
    {
        TrialPanel _trialPanel = null;

        public AgentLicenseView() : base()
        {
            // Registers this object as the shared instance, which Instance and the type check in
            // init both read.
            _instance = this;
            _backButton = new BitmapImage(new Uri("pack://application:,,,/ToolboxCommon;component/Resources/back.ico"));

            // Subscribes to a static event, so each constructed instance adds its own handler.
            LicenseViewManager.LicenseAccepted += agentLicenseViewLicenseAccepted;
        }

        public static AgentLicenseView Instance
        {
            get { return _instance as AgentLicenseView; }
        }

        void agentLicenseViewLicenseAccepted()
        {
            // A missing or successful heartbeat leads to the main panel; a failed result is only
            // cleared, so the next acceptance goes to the main panel.
            if (_heartBeatResult == null || _heartBeatResult.IsSuccess()) // Successfull heartbeat
            {
                licenseSwitchPanelInst(LicensePanels.Main, respectDeactivateRequirement: true);
            }
            else
                _heartBeatResult = null;

            App.MainWnd.updateTitle();
        }

        internal static void agentViewSetup(Grid mainGrid, LicensePanel normalFace)
        {
            UseForTools = false;

            setupViews(Application.Current.MainWindow, mainGrid, normalFace);
        }

        protected override void showPopupMenuInst()
        {
 	        App.MainWnd.showPopupMenu();
        }

        protected override void checkAndCreateTrialPanelInst()
        {
            // Trial licenses get one panel, created once and refreshed on later calls; any other
            // license removes it.
            if (LicenseManager.License.IsTrial())
            {
                if (_trialPanel == null)
                {
                    _trialPanel = new TrialPanel();
                    (_normalFace.Content as Grid).Children.Insert(0, _trialPanel);
                    Grid.SetRow(_trialPanel, 1);
                }
                _trialPanel.updateInfo();
            }
            else
                destroyTrialPanel();
        }

        public void destroyTrialPanel()
        {
            if (_trialPanel != null)
            {
                (_normalFace.Content as Grid).Children.Remove(_trialPanel);
                // Clearing the field lets checkAndCreateTrialPanelInst build a fresh panel when a
                // trial license appears again.
                _trialPanel = null;
            }
        }

        public override void authorizeThroughFacebook()
        {
            // Facebook uses a 420-pixel window and Google a 480-pixel one; both are sized and
            // placed by prepareAuthWindow.
            AuthorizeWindow authWnd = prepareAuthWindow(420);
            ToolboxCommon.LicenseViews.FacebookAuthPanel panel = new ToolboxCommon.LicenseViews.FacebookAuthPanel();

            // Control loads page on its own
            panel.OnCompleted += fbAuthCompleted;
            panel.OnErrorOccured += fbOnErrorOccured;

            Grid.SetRow(panel, 1);
            authWnd.mainGrid.Children.Add(panel);

            authWnd.Show();

            _authorizeWindow = authWnd;

            // The main window stays hidden while the sign-in window is open; authWndClosed shows
            // it again when that window closes.
            App.MainWnd.Hide();
        }

        public override void authorizeThroughGoogle()
        {
            AuthorizeWindow authWnd = prepareAuthWindow(480);
            ToolboxCommon.LicenseViews.GoogleAuthPanel panel = new ToolboxCommon.LicenseViews.GoogleAuthPanel();

            // Control loads page on its own
            panel.OnCompleted += googleAuthComleted;
            panel.OnErrorOccured += googleOnErrorOccured;

            Grid.SetRow(panel, 1);
            authWnd.mainGrid.Children.Add(panel);

            authWnd.Show();

            _authorizeWindow = authWnd;

            App.MainWnd.Hide();
        }

        private AuthorizeWindow prepareAuthWindow(int width)
        {
            // Force different size
            AuthorizeWindow authWnd = new AuthorizeWindow();
            MainWindow mainWnd = App.MainWnd;

            authWnd.Width = width;
            authWnd.Height = mainWnd.Height;
            authWnd.Top = mainWnd.Top;
            // Aligns the right edges: with the main window at Left 100 and Width 900, a 420-wide
            // window gets Left 580.
            authWnd.Left = mainWnd.Left + mainWnd.Width - authWnd.Width;

            authWnd.Closed += authWndClosed;

            return authWnd;
        }

        /// <summary>
        /// Runs on every close of a sign-in window, whatever caused it, and calls showPanel with
        /// false.
        /// </summary>
        void authWndClosed(object sender, EventArgs e)
        {
            App.MainWnd.Show();
            App.MainWnd.showPanel(false);
        }

        protected override void showSignInPanel()
        {
            licenseSwitchPanelInst(LicensePanels.SignInIntoAccount);

            App.MainWnd.showPanel(false);
        }

        public override void closeAuthorizeWindow(bool showWindow = true)
        {
            base.closeAuthorizeWindow(showWindow);
            // Deferred through the dispatcher so the main window is shown after the base close has
            // finished; the null check covers MainWnd being gone by the time the action runs.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (showWindow && App.MainWnd != null)
                {
                    App.MainWnd.Show();
                    App.MainWnd.showPanel();
                }
            }),
            DispatcherPriority.Normal);
        }

        public override void backFromAuthorizeWindow()
        {
            restoreWindows();
        }


        /// <summary>
        /// Shows the main window right away; closeAuthorizeWindow then shows it again through the
        /// dispatcher with showPanel.
        /// </summary>
        private void restoreWindows()
        {
            App.MainWnd.Show();
            closeAuthorizeWindow();
        }

        protected override LicensePanels updateLicensePanelsInst(bool forced = false)
        {
            LicensePanels res = base.updateLicensePanelsInst(forced);

            // Whatever panel the base chose, an invalid license deactivates every tool.
            if (!LicenseManager.License.IsValid())
                App.MainWnd.deactivateAllTools();

            return res;
        }

        protected override bool useTrialInst()
        {
            checkAndCreateTrialPanel();
            licenseSwitchPanelInst(LicensePanels.Main, respectDeactivateRequirement: true);

            // Always reports false after switching to the main panel.
            return false;
        }

        protected override void showHeartBeatErrorInst(ToolboxCommon.License.Result result)
        {
            // The switch must come first so that _curPanel holds the expired panel the cast below
            // expects.
            licenseSwitchPanelInst(LicensePanels.ExpiredPanel);
            
            ((ExpiredPanel)_curPanel).showHeartBeatError(result);

            App.MainWnd.showPanel(false);

            App.MainWnd.deactivateAllTools();
        }

        internal static void setupHeartBeatResut(ToolboxCommon.License.Result renewResult)
        {
            _heartBeatResult = renewResult;
        }

        internal static void init()
        {
            // Creates an instance only if none of this type exists; the constructor stores itself,
            // so the new object needs no variable.
            if (!(_instance is AgentLicenseView))
                new AgentLicenseView();
        }

        internal static void updateTrialPanel()
        {
            // Refreshes only a trial panel that already exists and never creates one.
            if (Instance._trialPanel != null)
                Instance._trialPanel.updateInfo();
        }

        public override LicensePanel createPanelFromType(LicensePanels panelType)
        {
            // Three panel types are built by the agent, and ToolsManage reuses one shared panel
            // instead of making a new one; every other type goes to the base.
            if (panelType == LicensePanels.OtherSettings)
                return new PreferencesPanel();
            else if (panelType == LicensePanels.ToolsManage)
                return Agent.Preferences.ToolsManagePanel.Instance;
            else if (panelType == LicensePanels.ToolboxErrors)
                return new ToolboxErrorsPanel();

            return base.createPanelFromType(panelType);
        }

        protected override void activateMainWindow()
        {
            App.MainWnd.showPanel();
        }

        protected override void processLicenseExpired()
        {
            // Deactivates all tools
            App.MainWnd.deactivateAllTools();

            // Closes all opened Present me
            App.MainWnd.closeAllOpenedPMNotifications();
        }
    }
}
