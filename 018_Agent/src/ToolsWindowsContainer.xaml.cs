/*
 * Manages what the user can do with a tool entry: launching it, showing its About and preferences
 * windows, pinning it to or removing it from the dashboard and recent lists, and building its
 * context menu. Each user-facing action first passes the license gate in checkLicenseExpired,
 * which may switch to a licensing panel and stop the action. Actions that change the favourites or
 * recents lists then refresh the library and dashboard views and log a usage event built by
 * getCEPDetails. A background check compares running process image paths with tool install paths
 * and sets each tool's state on the dispatcher thread.
 */
namespace Agent {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ToolboxCommon;
    using ToolboxCommon.License;
    using static Agent.Views.LibraryView;

    internal class ToolsUtils {
        /// <summary>
        /// Holds the license status seen at the last launch, so launchTool can detect a change into
        /// or out of InSignedTrialExpired.
        /// </summary>
        internal static LicenseStatus PrevLicStatus { get; set; }

        #region Process management (add/removre/launch etc)

        /// <summary>
        /// Builds the common event payload from the tool's name, ID and install path, and adds an
        /// Action key only when action is non-empty.
        /// </summary>
        private static CEPDictionary getCEPDetails(ToolInfo tool, string action = null) {
            var cep = new CEPDictionary {
                {"Name", tool.toolName },
                {"RegName", tool.toolID },
                {"Location", tool.installPath }
            };

            if (!string.IsNullOrEmpty(action)) {
                cep.Add("Action", action);
            }

            return cep;
        }

        private static void sendToolCEP(string eventName, ToolInfo tool, string action = null) {
            CEP.log(eventName, null, getCEPDetails(tool, action));
        }

        /// <summary>
        /// The library and recent buttons are refreshed even when Favs.add returns false, so their
        /// state is redrawn whether or not the tool was newly added.
        /// </summary>
        internal static void addToDashboard(ToolInfo tool) {
            if (ToolsCenter.Favs.add(tool)) {
                Views.DashboardView.Dash.addTool(tool);
                sendToolCEP("AddToDashboard", tool);
            }

            Views.LibraryView.Instance.updateToolsButtons();
            Views.DashboardView.Recent.updateToolsButtons();
        }

        /// <summary>
        /// The dashboard view and the event are touched only if the tool was actually in Favs.
        /// </summary>
        internal static void removeFromDashboard(ToolInfo tool) {
            if (ToolsCenter.Favs.remove(tool)) {
                sendToolCEP("RemoveFromDashboard", tool);
                Views.DashboardView.Dash.removeTool(tool);

                //если тул не в активном состоянии и удаляется с дашборда - то удаляем и из последних
                if (!tool.IsActive) {
                    ToolsCenter.Recents.remove(tool);
                }
            }
            Views.LibraryView.Instance.updateToolsButtons();
            Views.DashboardView.Recent.updateToolsButtons();
        }

        /// <summary>
        /// The recents list is updated without checking the result of add, and only the recent
        /// view's buttons are refreshed.
        /// </summary>
        internal static void addToRecent(ToolInfo tool) {
            ToolsCenter.Recents.add(tool);
            Views.DashboardView.Recent.updateToolsButtons();
        }

        internal static void removeFromRecent(ToolInfo tool) {
            // The view entry is removed only when the list removal succeeded, so the view follows
            // the list.
            if (ToolsCenter.Recents.remove(tool)) {
                Views.DashboardView.Recent.removeTool(tool);
            }
        }

        internal static void showToolAbout(ToolInfo tool) {
            if (checkLicenseExpired(tool, false)) {
                return;
            }

            sendToolCEP("ShowAbout", tool, "showAbout");
            Utils.executeProcessUnelevated(tool.installPath, "--about");
        }

        /// <summary>
        /// Opening the preferences also clears the tool's "new" label and hides the panel after
        /// starting the process with the --prefs argument.
        /// </summary>
        internal static void showToolPrefs(ToolInfo tool) {
            if (checkLicenseExpired(tool, false)) {
                return;
            }
            tool.IsNewLabelShown = false;
            Views.MainView.updateNewLabel();

            sendToolCEP("ShowPreferences", tool, "showPreferences");
            Utils.executeProcessUnelevated(tool.installPath, "--prefs");
            App.MainWnd.hidePanel(true);
        }

        internal static void addShortcut(ToolInfo tool) {
            Views.MainView.showShortcutsPanel(tool);
        }

        /// <summary>
        /// Gate order matters here: the license check runs before any state change, so a blocked
        /// launch leaves the "new" label, events and recents untouched.
        /// </summary>
        internal static void launchTool(ToolInfo toolInfo, LaunchType launchType, Views.ToolViews fromView, params string[] prms) {
            if (checkLicenseExpired(toolInfo, false)) {
                return;
            }
            
            toolInfo.IsNewLabelShown = false;
            Views.MainView.onToolLaunched(toolInfo);

            // Refreshes every tool's license button state when the status was or now is
            // InSignedTrialExpired. For example, if the previous status was InSignedTrialExpired
            // and the current one is not, the buttons are refreshed once and the new status is
            // stored, so the next launch skips the refresh.
            if (PrevLicStatus == LicenseStatus.InSignedTrialExpired || LicenseManager.License.getLicenseStatus() == LicenseStatus.InSignedTrialExpired) {
                updateToolsButtonsLicenseStates();
                PrevLicStatus = LicenseManager.License.getLicenseStatus();
            }

            var cep = getCEPDetails(toolInfo);
            cep.Add("LaunchSection", fromView.ToString());
            cep.Add("Filter", CurrentTag.ToString());
            CEP.log("LaunchTool", null, cep);

            // Maps the launch source to the first command-line argument. Launch types without a
            // case leave it as an empty string, which is still passed.
            var fromEnv = String.Empty;
            switch (launchType) {
                case LaunchType.ByButtonClick:
                case LaunchType.ByUpdateRestart:
                    fromEnv = Defines.LaunchFromAgentPrm;
                    break;
                case LaunchType.ByContextMenu:
                    fromEnv = Defines.LaunchFromContextMenu;
                    break;
                case LaunchType.ByShortcut:
                    fromEnv = Defines.LaunchFromHotkeyPrm;
                    break;
                default:
                    break;
            }

            // Tools in DONT_CLOSE_PTB_TOOLS keep the panel open. Tools in FORCE_CLOSE_PANEL_TOOLS
            // hide it at once with forceNoAnimation false. All others hide it after 500 ms, with
            // true passed to hidePanel.
            if (!ToolsCenter.DONT_CLOSE_PTB_TOOLS.Contains(toolInfo.toolID)) {
                if (ToolsCenter.FORCE_CLOSE_PANEL_TOOLS.Contains(toolInfo.toolID)) {
                    App.MainWnd.hidePanel(forceNoAnimation: false);
                }
                else {
                    Utils.performActionAfterTimeout(500, () => App.MainWnd.hidePanel(true));
                }
            }

            ToolSupport.ToolSupportCenter.onLaunchTool(toolInfo, launchType, prms);

            // The argument order is: launch source, then the prepared run-action arguments, then
            // any caller parameters such as a context-menu item's ActionArguments.
            List<string> args = new List<string>();
            args.Add(fromEnv);
            args.Add(CustomRunActions.prepareArguments(toolInfo.runAction));

            args.AddRange(prms);
            Utils.executeProcessUnelevated(toolInfo.installPath, args.ToArray());
            addToRecent(toolInfo);
        }

        internal static void updateToolsButtonsLicenseStates() {
            foreach (var x in ToolsCenter.Tools) {
                x.updateLicenseStates();
            }
        }

        internal static void updateToolState(ToolInfo tool, ToolStates state, bool forced) {
            tool.State = state;
            ToolsCenter.Recents.updateList();
            Views.DashboardView.Recent.updateToolsButtons();
            if (forced) {
                App.MainWnd.forcedStateActions(tool);
            }
            Views.MainView.updateNewLabel();
        }

        /// <summary>
        /// Returns true when work must stop. A null tool is allowed and only skips the buy action.
        /// When the license blocks work, every tool is deactivated first. A signed-in user then
        /// sees the trial buy action, the upgrade panel or the info panel. A signed-out user sees
        /// the expired-trial sign-in panel or the plain sign-in panel.
        /// </summary>
        internal static bool checkLicenseExpired(ToolInfo tool, bool forceNoAnimation = false) {
            if (!LicenseManager.canContinueWork(tool?.licenseApplyInfo)) {
                ToolsCenter.deactivateAllTools();
                if (LicenseManager.Account.IsSignedIn()) {
                    if (LicenseManager.License.IsTrialExpired()) {
                        if (tool != null) {
                            Views.ViewsManager.buyActionTrial(tool);
                        }
                    }

                    else if (LicenseManager.License.IsExpired()) {
                        Views.ViewsManager.switchPanel(LicensePanels.UpgradePanel, forceNoAnimation);
                    }
                    else {
                        Views.ViewsManager.switchPanel(LicensePanels.InfoPanel, forceNoAnimation);
                    }
                }
                else {
                    if (LicenseManager.License.IsTrialAnonymous() && LicenseManager.License.IsTrialExpired()) {
                        Views.ViewsManager.switchPanel(LicensePanels.SignInFromExpiredTrial, forceNoAnimation);
                        return true;
                    }

                    Views.ViewsManager.switchPanel(LicensePanels.SignInNeeded, forceNoAnimation);
                }

                return true;
            }
            return false;
        }

        #endregion

        #region Tools managemmet and integration infrastructure

        /// <summary>
        /// Builds the menu in a fixed order: tool-defined items, About, add or edit shortcut, then
        /// list actions, then a separator and Preferences when those are not hidden. The tool is
        /// kept in the menu's Tag.
        /// </summary>
        internal static ContextMenu createContextMenu(ToolInfo ti, Views.ToolViews forView) {
            var menu = new ContextMenu() { Tag = ti };
            var separatorStype = Application.Current.FindResource("Separator") as Style;

            if (ti.menuItems != null && ti.menuItems.Length > 0) {
                foreach (var item in ti.menuItems) {
                    menu.Items.Add(new CustomMenuItemForTool(ti, item));
                }
            }
            menu.Items.Add(makeMenuItem(ti, Properties.Strings.about, showToolAbout));

            var sh = Shortcuts.find(ti.toolID);
            var title = sh == null ? Properties.Strings.mainview_addShortcut : Properties.Strings.mainview_editShortcut;
            menu.Items.Add(makeMenuItem(ti, title, addShortcut));

            // In the Recent view, "remove from recent" is disabled while the tool is active. In
            // other views, a remove-from-dashboard item appears only for tools already in Favs.
            if (forView == Views.ToolViews.Recent) {
                menu.Items.Add(makeMenuItem(ti, Properties.Strings.mainView_keepInDashboard, addToDashboard));
                var mi = makeMenuItem(ti, Properties.Strings.mainView_removeFromRecent, removeFromRecent);
                mi.IsEnabled = !ti.IsActive;
                menu.Items.Add(mi);
            }
            else if (ToolsCenter.Favs.hasTool(ti)) {
                menu.Items.Add(makeMenuItem(ti, Properties.Strings.mainView_removeFromDashboard, removeFromDashboard));
            }

            if (!ti.hidePrefsMenu) {
                menu.Items.Add(new Separator() { Style = separatorStype });
                menu.Items.Add(makeMenuItem(ti, Properties.Strings.showPrefs, showToolPrefs));
            }

            return menu;
        }

        private static MenuItem makeMenuItem(ToolInfo ti, string title, Action<ToolInfo> handler) {
            var mi = new MenuItem() { Header = title };
            // The lambda captures ti, so each item always acts on the tool the menu was built for.
            mi.Click += (s, e) => { handler(ti); };
            return mi;
        }

        internal static void updateToolIcon(ToolInfo tool, ImageSource image) {
            tool.Image = image;
        }

        #endregion Tools manegement infrastructure

        #region Check if process is running

        /// <summary>
        /// The permanents list is copied on the calling thread before the worker starts, while
        /// toolsToCheck is enumerated inside the new thread.
        /// </summary>
        internal static void checkToolsRunningState(IEnumerable<ToolInfo> toolsToCheck) {
            var permanents = new List<ToolInfo>(ToolsCenter.Permanents.getTools());
            var thr = new Thread(delegate (object o) {
                checkToolsRunningThread(toolsToCheck.ToArray(), permanents);
            });

            thr.Start();
        }


        private static void checkToolsRunningThread(ToolInfo[] toolsToCheck, List<ToolInfo> permanents) {
            //делаем снапшот всех запущенных процессов и их путей
            var procs = Process.GetProcesses();
            List<string> all_procs_paths = new List<string>();
            var sb = new StringBuilder(512);
            // Processes that cannot be opened, or whose image-path query fails (for example, a
            // path longer than the 512-character buffer), are left out of the snapshot.
            foreach (var pr in procs) {
                //открываем каждый процесс только для того чтобы запросить его полный путь
                var hProc = Win32Api.OpenProcess(Win32Api.PROCESS_QUERY_LIMITED_INFORMATION, false, pr.Id);
                if (hProc != IntPtr.Zero) {
                    // The buffer capacity is passed in by reference and the query updates it, so
                    // it is reset from Capacity for each process.
                    int size = sb.Capacity;
                    if (Win32Api.QueryFullProcessImageName(hProc, 0, sb, ref size)) {
                        // Both sides are normalised with GetFullPath and ToLower, so a
                        // case-insensitive path comparison becomes a plain list lookup.
                        var path = System.IO.Path.GetFullPath(sb.ToString()).ToLower(); //полный путь приведенный к нижнему регистру чтобы облегчить перебор в списке
                        all_procs_paths.Add(path);
                    }
                    Win32Api.CloseHandle(hProc);
                }
            }

            var toolToUpdate = new Dictionary<ToolInfo, ToolboxCommon.ToolStates>();

            // Not running: permanent tools become NotReady and others become Ready. Running but
            // not active: the tool becomes On. Running and already active: no entry is added and
            // the state is kept. Each tool can appear only once, because Dictionary.Add throws on
            // a repeated key.
            foreach (var t in toolsToCheck) {
                var path = System.IO.Path.GetFullPath(t.installPath).ToLower();
                if (!all_procs_paths.Contains(path)) {

                    toolToUpdate.Add(t, permanents.Contains(t) ? ToolStates.NotReady : ToolStates.Ready);
                }
                else {
                    if (!t.IsActive) {
                        toolToUpdate.Add(t, ToolStates.On);
                    }
                }
            }

            if (toolToUpdate.Count > 0) {
                // State changes are applied on the dispatcher thread, since the tools are
                // UI-bound, and only when at least one tool changed.
                Utils.execInDispatcher(() => {
                    foreach (var kp in toolToUpdate) {
                        kp.Key.State = kp.Value;
                    }
                });
            }
        }

        #endregion Check if process is running
    }

    /// <summary>
    /// A menu item built from a tool-defined ToolMenuItem. Its sub-items are built recursively with
    /// the same tool.
    /// </summary>
    internal class CustomMenuItemForTool : MenuItem {
        ToolMenuItem _info;
        ToolInfo _tool;
        internal CustomMenuItemForTool(ToolInfo tool, ToolMenuItem info) {
            this._info = info;
            this._tool = tool;
            Header = info.Content;
            Style = (Style)FindResource("UIKit.MenuItem");
            foreach (var item in info.SubItems) {
                Items.Add(new CustomMenuItemForTool(tool, item));
            }
        }

        protected override void OnClick() {
            base.OnClick();
            processAction(_info.Action, _info.ActionArguments);
        }

        /// <summary>
        /// Only RunWithParameters does anything. It launches the tool as a context-menu launch from
        /// the current view and passes the item's argument string as one extra parameter. Other
        /// actions are ignored.
        /// </summary>
        private void processAction(CustomRunActions.RunAction action, String actionArguments) {
            if (action == CustomRunActions.RunAction.RunWithParameters) {
                ToolsUtils.launchTool(_tool, LaunchType.ByContextMenu, Views.MainView.CurrentView, actionArguments);
            }
        }
    }
}
