/*
 * Builds a settings panel that lists every tool, either on its own row or nested under a
 * collapsible group row, with a checkbox per row that decides whether the tool is hidden. It is
 * created once through Instance, which fills the list from App.Tools and subscribes to the main
 * window's tools-loaded event. Checkbox clicks write straight into App.Tools' hidden list through
 * AddHidden and RemoveHidden. Group checkboxes are tri-state: a group shows true, false, or null
 * (mixed) depending on how many of its tools are hidden.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ToolboxCommon.LicenseViews;


namespace Agent.Preferences
{
    /// <summary>
    /// Display "Tools" Manage panel
    /// </summary>
    public partial class ToolsManagePanel : LicensePanel
    {
        /// <summary>
        /// Single shared panel, created on first use of Instance.
        /// </summary>
        private static ToolsManagePanel _instance;
        /// <summary>
        /// Every group row created in LoadAll, used there to find the group a tool belongs to by
        /// name.
        /// </summary>
        private List<GroupExpanderPanel> _activeGroupExpanders = new List<GroupExpanderPanel>(); 


        /// <summary>
        /// Private so that construction only happens through Instance; the whole list is built once
        /// here.
        /// </summary>
        private ToolsManagePanel()
        {
           
            InitializeComponent();
            LoadAll();
            App.MainWnd.OnToolsLoaded += MainWnd_OnToolsLoaded;
        }

        /// <summary>
        /// Re-applies the hidden state whenever the main window reports that tools were loaded.
        /// </summary>
        private void MainWnd_OnToolsLoaded(object sender)
        {
            
            // Only sets hidden tools to false and never resets others to true, so rows already
            // showing true stay true.
            LoadValuesInCheckboxes();
        }

        /// <summary>
        /// Lazily creates the panel on first access, so the UI build and the event subscription
        /// happen exactly once per instance.
        /// </summary>
        public static ToolsManagePanel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ToolsManagePanel();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Groups must be added before tools, because each tool looks up its group among
        /// _activeGroupExpanders.
        /// </summary>
        private void LoadAll()
        {
            // load all groups
            foreach (GroupInfo group in App.Tools.Groups.OrderBy(x => x.name))
            {
                GroupExpanderPanel groupElem = new GroupExpanderPanel(group);

                groupElem.OnGroupChecked += GroupElem_OnGroupChecked;
                groupElem.OnToggleButtonClicked += GroupElem_OnToggleButtonClicked;
                listGroupsTools.Children.Add(groupElem);
                _activeGroupExpanders.Add(groupElem);
            }

            // load all tools
            foreach (ToolInfo info in App.Tools.Tools.OrderBy(x => x.toolName))
            {
                SingleToolSetting toolst = new SingleToolSetting(info);

                toolst.OnCheckedChanged += Toolst_OnCheckedChanged;
                toolst.OnSettingsClicked += Toolst_OnSettingsClicked;
                // Tools flagged hidePrefsMenu get no settings button.
                toolst.optionButton.Visibility = info.hidePrefsMenu ? Visibility.Collapsed : Visibility.Visible;

                // add tools to group if part of one
                GroupExpanderPanel group = _activeGroupExpanders.FirstOrDefault(x => x.GroupName == info.group);

                // A tool whose group name matches no group row is added at top level instead.
                if (group != null)
                {
                    
                    toolst.Background = Brushes.Transparent;
                    // Indents nested tools under their group; the option button margin is only
                    // shifted when it is visible.
                    toolst.chkShowInUI.Margin = new Thickness(57, 0, 0, 0);
                    
                    if(toolst.optionButton.Visibility == Visibility.Visible)
                        toolst.optionButton.Margin = new Thickness(-35, 0, 0, 0);

                    // Nested tools start collapsed until the group's toggle button opens them.
                    group.toolChildren.Visibility = Visibility.Collapsed;
                    group.toolChildren.Children.Add(toolst);
                    
                } else
                {
                    listGroupsTools.Children.Add(toolst);
                }
            }

            // now that all tools have been added, assign all relevant child settings checkbox values
            LoadValuesInCheckboxes();
        }

        /// <summary>
        /// Derives each row's checkbox state from App.Tools.HiddenTools; walks only top-level rows
        /// and, for groups, their direct children.
        /// </summary>
        private void LoadValuesInCheckboxes()
        {
            foreach (object obj in listGroupsTools.Children)
            {
                if (obj is GroupExpanderPanel)
                {
                    GroupExpanderPanel group = obj as GroupExpanderPanel;

                    // Counts hidden tools in the group to choose the tri-state value.
                    int counter = 0;

                    foreach (object toolObj in group.toolChildren.Children)
                    {
                        SingleToolSetting toolInGrp = toolObj as SingleToolSetting;

                        
                        // tool disabled
                        if (App.Tools.HiddenTools.Any(x => x.toolID == toolInGrp.toolId))
                        {
                            toolInGrp.ShowInUI = false;
                            counter++;
                        }
                    }

                    // all tooltypes are enabled
                    if (counter == 0)
                    {
                        group.ShowInUI = true;
                    }
                    // tooltypes are enabled and disabled
                    else if (counter != group.toolChildren.Children.Count)
                    {
                        group.ShowInUI = null;
                    }
                    // all tooltype are disabled
                    else if (counter == group.toolChildren.Children.Count)
                    {
                        group.ShowInUI = false;
                    }
                }
                else
                {
                    SingleToolSetting tool = obj as SingleToolSetting;

                    // tool is disabled
                    if (App.Tools.HiddenTools.Any(x => x.toolID == tool.toolId))
                    {
                        tool.ShowInUI = false;
                    }
                }
            }
            
        }


        // Actions

        private void GroupElem_OnGroupChecked(object sender, GroupExpanderPanel group)
        {
            CheckBox chkShowInUI = sender as CheckBox;

            // The new value is the opposite of what IsChecked reads when the event fires, with
            // null counting as false.
            bool showInUI = !chkShowInUI.IsChecked.GetValueOrDefault();

            // if checkbox is null, reverse the checkbox off the click event
            if (group.ShowInUI == null)
            {
                showInUI = false;
            }


            foreach (object obj in group.toolChildren.Children)
            {
                SingleToolSetting toolst = obj as SingleToolSetting;
                toolst.ShowInUI = showInUI;


                ToolInfo tool = App.Tools.Tools.FirstOrDefault(x => x.toolName == toolst.ToolName);

                // A child whose name matches no tool ends the loop, leaving the later children
                // unchanged.
                if (tool == null) return;

                if (toolst.ShowInUI)
                {
                    App.Tools.RemoveHidden(tool);
                }
                else
                {
                    App.Tools.AddHidden(tool);
                }

            }
            
        }

        private void GroupElem_OnToggleButtonClicked(object sender, GroupExpanderPanel group)
        {
            ToggleButton toggleBtn = sender as ToggleButton;

            if (toggleBtn != null)
            {
                // Shows the group's tools only while the toggle is checked; a null state counts as
                // closed.
                group.toolChildren.Visibility = toggleBtn.IsChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Toolst_OnSettingsClicked(object sender, SingleToolSetting tool)
        {
            ToolInfo t = App.Tools.Tools.FirstOrDefault(x => x.toolName == tool.ToolName);

            // Passes the tool found by name, which is null when no tool matches.
            App.MainWnd.showToolPreferences(t);
        }

        private void Toolst_OnCheckedChanged(object sender, SingleToolSetting tool)
        {
            CheckBox chkShowInUI = sender as CheckBox;
            
            // As with groups, the tool's new visibility is the opposite of the checkbox's current
            // reading.
            bool toolVisible = !chkShowInUI.IsChecked.GetValueOrDefault();

            ToolInfo t = App.Tools.Tools.FirstOrDefault(x => x.toolName == tool.ToolName);

            if (t == null) return;

            if (toolVisible)
            {
                App.Tools.RemoveHidden(t);
            }
            else
            {
                App.Tools.AddHidden(t);
            }
            
            // Climbs tool, then tool list, then inner panel, then group row; for a top-level tool
            // this chain fails and the method stops here.
            var toolsPanel = tool.Parent as StackPanel;

            var g = toolsPanel.Parent as StackPanel;

            if (g == null) return;

            var grpexpandpan = g.Parent as GroupExpanderPanel;



            int count = 0;

            if (grpexpandpan != null)
            {
                foreach (var obj in grpexpandpan.toolChildren.Children)
                {
                    var t2 = obj as SingleToolSetting;

                    // A child that is not a tool row stops the method without updating the group
                    // checkbox.
                    if (t2 == null) return;

                    // The sender always reads !toolVisible here, so it is never counted; count is
                    // the number of siblings already in the new state.
                    if (toolVisible == t2.chkShowInUI.IsChecked.GetValueOrDefault())
                    {
                        count += 1;
                    }
                }

                // If every sibling matches, the group takes the same value. For example, in a
                // 3-tool group, showing one while the other two are shown gives count 2, so the
                // group becomes true.
                if (count == grpexpandpan.toolChildren.Children.Count - 1)
                {
                    grpexpandpan.ShowInUI = toolVisible;
                }
                else
                {
                    grpexpandpan.ShowInUI = null;
                }
            }
        }


        // UI Events / Properties

        public override LicensePanels PanelType
        {
            // Identifies this panel to the license view system.
            get { return LicensePanels.TOOLS; }
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns to whichever license view was shown before this one.
            LicenseViewManager.licenseSwitchBack();
        }


    }
}
