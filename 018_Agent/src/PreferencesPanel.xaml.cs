/*
 * Backs the preferences view: icon placement, suggestion and CEP log settings, and the list of
 * tool keyboard shortcuts. Icon placement uses two bool dependency properties whose change
 * callback writes App.Prefs.IconPlacement and reapplies the placement on the main window.
 * _toolsShortcuts is bound to lstShortcuts and rebuilt when the panel loads. Later add, update and
 * remove calls edit it in place, keeping the agent entry first and the tools in name order.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Agent.Views.Banner;
using ToolboxCommon;

namespace Agent
{
	public partial class PreferencesPanel : Views.ViewPanel
	{
		/// <summary>
		/// Both properties share one callback and have no default value in their metadata, so they
		/// start false.
		/// </summary>
		public static DependencyProperty IsTaskbarIconProp = DependencyProperty.Register("IsTaskbarIcon", typeof(bool), typeof(PreferencesPanel), new PropertyMetadata(onIconPropChanged));
		public static DependencyProperty IsTrayIconProp = DependencyProperty.Register("IsTrayIcon", typeof(bool), typeof(PreferencesPanel), new PropertyMetadata(onIconPropChanged));

		public bool IsTaskbarIcon
		{
			get { return (bool)GetValue(IsTaskbarIconProp); }
			set { SetValue(IsTaskbarIconProp, value); }
		}

		public bool IsTrayIcon
		{
			get { return (bool)GetValue(IsTrayIconProp); }
			set { SetValue(IsTrayIconProp, value); }
		}

		private ObservableCollection<ToolShortcut> _toolsShortcuts = new ObservableCollection<ToolShortcut>();

		public PreferencesPanel()
		{
			// Setting these before InitializeComponent fires the change callback for whichever
			// becomes true, which writes the same placement back, logs it and calls
			// setupIconPlacement.
			IsTaskbarIcon = App.Prefs.IconPlacement == AgentPreferences.IconPlacements.InTaskBar;
			IsTrayIcon = App.Prefs.IconPlacement == AgentPreferences.IconPlacements.InTrayOnly;

			InitializeComponent();

			_showCEPLogs.IsChecked = CEP.Prefs.SendCEPLogs;
			_showSuggestions.IsChecked = !App.Prefs.DoNotShowSuggestions;
		}

		private void showSuggestionsChanged(object sender, RoutedEventArgs e)
		{
			// Stored negated: checked gives DoNotShowSuggestions false, while unchecked or
			// indeterminate gives true.
			App.Prefs.DoNotShowSuggestions = _showSuggestions.IsChecked != true;
		}

		internal override bool isBannerSupported(BannerTypes type) { return false; }

		internal void updateView()
		{
			_taskBarIconBtn.IsChecked = App.Prefs.IconPlacement == AgentPreferences.IconPlacements.InTaskBar;
			_trayIconBtn.IsChecked = App.Prefs.IconPlacement == AgentPreferences.IconPlacements.InTrayOnly;
		}

		public override LicensePanels PanelType { get { return LicensePanels.Preferences; } }

		private void checkbox_KeyDown(object sender, KeyEventArgs e)
		{
			CheckBox cb = sender as CheckBox;

			// Return or Space toggles the box; a null IsChecked stays null, because negating a
			// null bool? yields null.
			if (e.Key == Key.Return || e.Key == Key.Space)
				cb.IsChecked = 
					!cb.IsChecked;
		}

		private void checkCEPLogsChanged(object sender, RoutedEventArgs e)
		{
			bool sendLogs = _showCEPLogs.IsChecked ?? false;
			// Acts only on a real change. The farewell log is sent while the old setting still
			// holds, and only then is the new value stored. When logging is turned off, sendCEP
			// runs after the preference is already false.
			if (sendLogs != CEP.Prefs.SendCEPLogs)
			{
				string action = sendLogs ? CEP.ACTION_CEPENABLED : CEP.ACTION_CEPDISABLED;
				CEP.logFarewell(action, new CEPDictionary { { "Type", "FromAgent" } });
				Logging.PTLog($"CEP reports send state changed to '{sendLogs}' in Agent ");
				CEP.Prefs.SendCEPLogs = sendLogs;
				if (!sendLogs)
				{
					CEPGrab.sendCEP(true, null);
				}
			}
		}

		private void learnMoreLinkClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start(Links.ToolboxCEPLink);
			}
			catch (Exception ex)
			{
				Logging.PTLog("Unable to open Learn More link for CEP option: {0}", ex.Message);
			}
		}

		private static void onIconPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Only a change to true acts. Clearing one property does nothing, so placement follows
			// whichever property was last set true.
			if (Convert.ToBoolean(e.NewValue))
			{
				PreferencesPanel pnl = d as PreferencesPanel;
				if (e.Property == IsTaskbarIconProp)
					pnl.onIconPropSet(AgentPreferences.IconPlacements.InTaskBar);
				else if (e.Property == IsTrayIconProp)
					pnl.onIconPropSet(AgentPreferences.IconPlacements.InTrayOnly);
			}
		}

		private void onIconPropSet(AgentPreferences.IconPlacements newValue)
		{
			App.Prefs.IconPlacement = newValue;
			CEP.log("IconModeChanged", new CEPDictionary { { "Mode", newValue.ToString() } });
			App.MainWnd.setupIconPlacement();
		}

		public void loadToolShortcuts()
		{
			_toolsShortcuts.Clear();
			// The agent's own shortcut goes first, followed by tools sorted by toolName. Tools
			// without a registered shortcut are left out.
			Shortcut agentSh = Shortcuts.find("TelneMex");
			if (agentSh != null)
				_toolsShortcuts.Add(new ToolShortcut(ToolsCenter.AgentToolInfo, agentSh.hotKeyString));

			foreach (ToolInfo tool in ToolsCenter.Tools.OrderBy(x => x.toolName))
			{
				Shortcut sh = Shortcuts.find(tool.toolID);
				if (sh != null)
					_toolsShortcuts.Add(new ToolShortcut(tool, sh.hotKeyString));
			}

			lstShortcuts.ItemsSource = _toolsShortcuts;
		}

		internal bool removeToolShortcut(ToolShortcut tsh)
		{
			return _toolsShortcuts.Remove(tsh);
		}

		internal bool removeToolShortcut(ToolInfo ti)
		{
			// Returns false and leaves the list unchanged when no entry's Tool equals ti;
			// otherwise it removes only the first match.
			int ix = _toolsShortcuts.findIndex(x => x.Tool == ti);
			if (ix < 0)
				return false;
			else
				_toolsShortcuts.RemoveAt(ix);
			return true;
		}

		private void ViewPanel_Loaded(object sender, RoutedEventArgs e)
		{
			loadToolShortcuts();
		}

		private void addShortcutClicked(object sender, RoutedEventArgs e)
		{
			// showBanner must run first, because CurrentBanner is read right after it; the panel
			// is then pinned to the bottom, 45 units up.
			Overlay.showBanner(Overlays.OverlayPanels.AddShortcutView);
			AddShortcutPanel addSh = Overlay.CurrentBanner as AddShortcutPanel;
			addSh.VerticalAlignment = VerticalAlignment.Bottom;
			addSh.Margin = new Thickness(0, 0, 0, 45);
			addSh.showEmpty();
		}

		internal void addToolShortcut(string toolID)
		{
			// The agent's ID maps to AgentToolInfo, and any other ID is looked up in
			// ToolsCenter.Tools. A shortcut for toolID must already be registered, since sh is
			// used without a null check.
			ToolInfo ti = toolID == "TelneMex" ? ToolsCenter.AgentToolInfo : ToolsCenter.Tools.FirstOrDefault(x => x.toolID == toolID);
			Shortcut sh = Shortcuts.find(toolID);
			ToolShortcut tsh = new ToolShortcut(ti, sh.hotKeyString);
			insertToolShortcut(tsh);
		}

		internal void updateToolShortcut(string toolID)
		{
			Shortcut sh = Shortcuts.find(toolID);
			ToolShortcut tsh = _toolsShortcuts.FirstOrDefault(x => x.Tool.toolID == toolID);

			// The item is replaced rather than changed, so the collection raises a replace
			// notification and the bound list redraws. The tool must already be listed.
			if (tsh.KeysCombination != sh.hotKeyString)
			{
				ToolShortcut newTsh = new ToolShortcut(tsh.Tool, sh.hotKeyString);
				int tshIx = _toolsShortcuts.IndexOf(tsh);
				_toolsShortcuts[tshIx] = newTsh;
			}
		}

		private void insertToolShortcut(ToolShortcut tsh)
		{
			string tn = tsh.Tool.toolName;
			// The agent always goes to index 0. Any other tool goes before the first non-agent
			// entry whose name sorts after its own, or is appended when there is none. Example:
			// for [Agent, Alpha, Delta], inserting Charlie gives index 2 and the list [Agent,
			// Alpha, Charlie, Delta].
			int ix = tsh.Tool == ToolsCenter.AgentToolInfo ? 0 : _toolsShortcuts.findIndex(x => (x.Tool != ToolsCenter.AgentToolInfo) && (x.Tool.toolName.CompareTo(tn) > 0), 0);
			if (ix >= 0)
				_toolsShortcuts.Insert(ix, tsh);
			else
				_toolsShortcuts.Add(tsh);
		}
	}
}
