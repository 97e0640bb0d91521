/*
 * Builds and manages a toolbox panel whose wrapPanel holds group buttons followed by ungrouped
 * tool buttons. Checking a group button inserts a group view at the start of the next row, expands
 * it with that group's tools and draws a ledge polygon whose notch points at the button. Shared
 * state lives in App.Tools (selected and hidden items), App.MainWnd (selected group button,
 * handlers, context menu) and App.Prefs (hidden panels). Icon and state updates locate a tool's
 * button either among the top-level buttons or in the group panel. While the group panel expands,
 * a transparent placeholder reserves space until its animation completes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ToolboxCommon;

namespace Agent {
    public partial class ToolsPanel : UserControl {
        /// <summary>
        /// Transparent placeholder appended to wrapPanel while the group panel expands from
        /// collapsed, so the layout reserves room; it is removed once the expand animation
        /// completes.
        /// </summary>
        private Border _impostor;
        public ToolsPanel() {
            InitializeComponent();
        }
        
        internal bool IsExpanded { get { return mainPanel.IsExpanded; } set { mainPanel.IsExpanded = value; } }

        internal string header {
            get { return mainPanel.Header as string; }
            set { mainPanel.Header = value; }
        }
        /// <summary>
        /// The group view starts as a child of wrapPanel and is taken out on load;
        /// groupButtonChecked inserts it again when a group is selected.
        /// </summary>
        void ControlLoaded(object sender, RoutedEventArgs e) {
            wrapPanel.Children.Remove(groupPanelView);
        }

        private void panelExpander_ExpandedChanged(object sender, RoutedEventArgs e) {
            // Change events raised before the control is loaded are ignored, so initial state is
            // not written to the preferences, which key hidden panels by this control's Name.
            if (!IsLoaded) return;
                var expander = sender as DelayedExpander;

                if (expander.IsExpanded)
                    App.Prefs.removeHiddenPanel(Name);
                else
                    App.Prefs.addHiddenPanel(Name);
        }

        /// <summary>
        /// Horizontal position, in wrapPanel coordinates, of the checked group button's point 18
        /// pixels from its left edge; the ledge's notch starts here.
        /// </summary>
        double _ledgePosition;

        WrapPanel getGroupToolsPanel() {
            return groupPanel.Content as WrapPanel;
        }

        /// <summary>
        /// Expanded: the placeholder is dropped, the group panel takes the tools WrapPanel's
        /// height, and its scroll viewer is resized after a layout pass. Collapsed: the group view
        /// is hidden and removed, and wrapPanel is measured and arranged at once so the main
        /// panel's height animation uses the smaller size.
        /// </summary>
        void groupPanelAnimationComplete(object sender, EventArgs e) {
            if (groupPanel.IsExpanded) {
                wrapPanel.Children.Remove(_impostor);
                // This local shadows the groupPanel field, which is reached through this.
                var groupPanel = getGroupToolsPanel();
                this.groupPanel.Height = groupPanel.Height;
                wrapPanel.UpdateLayout();
                this.groupPanel.updateHeight();
            } else {
                groupPanelView.Visibility = System.Windows.Visibility.Collapsed;
                wrapPanel.Children.Remove(groupPanelView);
                wrapPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                wrapPanel.Arrange(new Rect(wrapPanel.DesiredSize));
                mainPanel.animateHeight(false);
            }
            mainPanel.animateHeight(false);
        }

        private void groupPanelStackSizeChanged(object sender, SizeChangedEventArgs e) {
            prepareLedgePoints();
        }

        void prepareLedgePoints() {
            var ledgePoints = ledge.Points;
            // An existing collection is reused only when it already holds exactly seven points.
            if (ledgePoints == null || ledgePoints.Count != 7) {
                ledgePoints = new PointCollection(7);
                for (int i = 0; i < 7; ++i) ledgePoints.Add(new Point());
            }
            // Points 0 to 2 form a notch 24 wide and 12 high; with _ledgePosition 100 it runs
            // (100,12), (112,0), (124,12). The rest trace the right edge at the main window's
            // width, the bottom two pixels above the stack's height, and the left edge back to y
            // 12.
            ledgePoints[0] = new Point(_ledgePosition, 12);
            ledgePoints[1] = new Point(_ledgePosition + 12, 0);
            ledgePoints[2] = new Point(_ledgePosition + 24, 12);
            ledgePoints[3] = new Point(App.MainWnd.ActualWidth, 12);
            ledgePoints[4] = new Point(App.MainWnd.ActualWidth, groupPanelStack.ActualHeight - 2);
            ledgePoints[5] = new Point(0, groupPanelStack.ActualHeight - 2);
            ledgePoints[6] = new Point(0, 12);
            ledge.Points = ledgePoints;
        }

        void groupButtonChecked(object sender, RoutedEventArgs e) {
            // Handles both checking and unchecking of a group button.
            var btn = sender as GroupButton;
            if (btn.IsChecked) {
                // The selection changes before the previous button is unchecked, so if that
                // uncheck reaches this handler its group no longer matches SelectedGroup and the
                // panel is not collapsed.
                App.Tools.SelectedGroup = btn.Group;
                if (App.MainWnd._selectedGroupBtn != null)
                    App.MainWnd._selectedGroupBtn.IsChecked = false;

                var groupBtnIndex = 0;
                // Scans the leading run of group buttons and stops at the first child of another
                // type; preparePanel adds all group buttons before any tool button.
                for (int i = 0; i < wrapPanel.Children.Count; ++i) {
                    var grpButton = wrapPanel.Children[i] as GroupButton;
                    if (grpButton == null)
                        break;

                    if (btn != grpButton)
                        grpButton.IsChecked = false;
                    else {
                        var pos = grpButton.PointToScreen(new Point(18, 0));
                        pos = wrapPanel.PointFromScreen(pos);
                        _ledgePosition = pos.X;
                        prepareLedgePoints();
                        groupBtnIndex = i;
                    }
                }
                if (!wrapPanel.Children.Contains(groupPanelView)) {
                    // The group view goes at the start of the row after the button's row. With a
                    // row size of 4 and the button at index 5, newIndex is 2 and the view is
                    // inserted at 8, or at the end if fewer children exist; when the view is
                    // already present only the main panel's height is re-animated.
                    var newIndex = 1 + groupBtnIndex / ToolsCenter.MAX_TOOLS_IN_ROW;
                    groupBtnIndex = Math.Min(newIndex * ToolsCenter.MAX_TOOLS_IN_ROW, wrapPanel.Children.Count);
                    wrapPanel.Children.Insert(groupBtnIndex, groupPanelView);
                }
                else mainPanel.animateHeight();
            }
            else if (App.Tools.SelectedGroup == btn.Group) {
                // Unchecking clears the selection only for the button of the currently selected
                // group.
                App.MainWnd._selectedGroupBtn = null;
                groupPanel.IsExpanded = false;
                App.Tools.SelectedGroup = null;
            }
            // Runs after a check as well as after an uncheck, whenever a group remains selected.
            if (App.Tools.SelectedGroup != null) {
                groupPanelView.Visibility = System.Windows.Visibility.Visible;

                // Captured before IsExpanded is set, since the placeholder is needed only when
                // expanding from collapsed.
                var wasRetracted = groupPanel.IsExpanded == false;
                groupPanel.IsExpanded = true;
                App.MainWnd._selectedGroupBtn = btn;
                updatePermanentGroupState();
                if (wasRetracted) {
                    // Sized from the group panel's width less 40 and its content presenter's
                    // height, which updatePermanentGroupState has just laid out.
                    if (_impostor == null) _impostor = new Border() { 
                            Width = groupPanel.ActualWidth - 40,
                            Height = groupPanel.Presenter.ActualHeight,
                            Background = Brushes.Transparent };
                    else {
                        _impostor.Width = groupPanel.ActualWidth - 40;
                        _impostor.Height = groupPanel.Presenter.ActualHeight;
                    }
                    if (!wrapPanel.Children.Contains(_impostor))
                       wrapPanel.Children.Add(_impostor);
                    // Laying out wrapPanel at once lets the main panel animate its height to
                    // include the placeholder.
                    wrapPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    wrapPanel.Arrange(new Rect(wrapPanel.DesiredSize));
                    mainPanel.animateHeight();
                }
            }
        }

        internal void updateToolIcon(ToolInfo tool, ImageSource imageSource) {
            // Top-level buttons are tried first; otherwise the tool's button in the group panel,
            // if shown, gets the image.
            var btn = wrapPanel.Children.FirstOrDefault<ImagedButton>(x => { return x.Tool == tool; });
            if (btn == null) {
                updatePermanentGroupState(tool, imageSource);
                return;
            }
            btn.Image = imageSource;
        }

        void updatePermanentGroupState() {
            var grpToolsPanel = getGroupToolsPanel();
            // Rebuilds from scratch; with no selected group the panel stays empty.
            grpToolsPanel.Children.Clear();
            if (App.Tools.SelectedGroup == null) return;
            foreach (var t in App.Tools.SelectedGroup.tools) {
                if (App.Tools.HiddenTools.Contains(t)) continue;
                var btn = prepareToolButton(t);
                var margin = btn.Margin;
                margin.Bottom += 6;
                margin.Top += 4;
                // The count before the add is the button's index, so buttons 0, 4, 8 and so on,
                // each starting a row of four, get 12 more left margin.
                if (grpToolsPanel.Children.Count % 4 == 0)
                    margin.Left += 12;
                btn.Margin = margin;
                btn.Image = t.image;
                // A circle marks tools whose state is Active or InProgress.
                btn.CircleVisible = t.state == ToolStates.Active || t.state == ToolStates.InProgress;
                btn.LabelMargin = new Thickness();
                grpToolsPanel.Children.Add(btn);
            }
            // Forces layout so sizes are current for the placeholder sizing and height updates
            // that follow.
            grpToolsPanel.UpdateLayout();
        }

        void updatePermanentGroupState(ToolInfo tool, ImageSource imagesource = null) {
            var grpToolsPanel = getGroupToolsPanel();

            if (App.Tools.SelectedGroup == null) return;
            // Returns quietly if the tool has no button in the group panel, e.g. it is hidden or
            // belongs to another group.
            var btn = grpToolsPanel.Children.FirstOrDefault<ImagedButton>(x => { return x.Tool == tool; });
            if (btn == null) return;
            btn.CircleVisible = tool.state == ToolStates.Active || tool.state == ToolStates.InProgress;
            // An explicit image overrides the tool's own.
            if (imagesource != null)
                btn.Image = imagesource;
            else
                btn.Image = tool.image;

            grpToolsPanel.UpdateLayout();
        }

        /// <summary>
        /// Every tool button is 80 wide and shares the main window's context menu and its click,
        /// context-menu and mouse-down handlers.
        /// </summary>
        ImagedButton prepareToolButton(ToolInfo info) {
            var imagedBtn = new ImagedButton();
            imagedBtn.Tool = info;
            imagedBtn.Image = info.image;
            imagedBtn.LabelText = info.toolName;
            imagedBtn.Width = 80;
            imagedBtn.Margin = new Thickness(2, 4, 2, 4);

            imagedBtn.CircleVisible = false;
            if (!string.IsNullOrEmpty(info.description)) {
                imagedBtn.ToolTip = info.description;
            }
            imagedBtn.NewLabelVisible = info.showNewLabel;

            imagedBtn.ContextMenu = App.MainWnd._toolButtonsMenu;
            imagedBtn.ContextMenuOpening += App.MainWnd.btn_ContextMenuOpening;
            imagedBtn.Click += App.MainWnd.toolButtonClick;
            imagedBtn.PreviewMouseLeftButtonDown += App.MainWnd.btn_PreviewMouseLeftButtonDown;

            return imagedBtn;
        }

        internal void hideNewLabels(ToolInfo tool) {
            ImagedButton btn;
            bool hasNewToolsInGroup;

            btn = wrapPanel.Children.FirstOrDefault<ImagedButton>(x => { return x.Tool == tool; });
            // A top-level button whose label is already hidden falls through to the group panel
            // search.
            if (btn != null && btn.NewLabelVisible) {
                btn.NewLabelVisible = false;
                return;
            }
            btn = getGroupToolsPanel().Children.FirstOrDefault<ImagedButton>(x => { return x.Tool == tool; });
            if (btn != null) {
                if (btn.NewLabelVisible) {
                    btn.NewLabelVisible = false;
                    var group = App.Tools.Groups.FirstOrDefault(x => x.tools.Contains(tool));
                    hasNewToolsInGroup = false;
                    // The group's flag is recomputed from every tool's showNewLabel, this tool's
                    // included, so it clears only when none is still set; then the group button's
                    // label is hidden too.
                    foreach (var t in group.tools) {
                        if (t.showNewLabel) {
                            hasNewToolsInGroup = true;
                            break;
                        }
                    }
                    group.showNewLabel = hasNewToolsInGroup;
                    if (!group.showNewLabel) {
                        var grpBtn = wrapPanel.Children.FirstOrDefault<GroupButton>(x => { return x.Group == group; });
                        if (grpBtn != null)
                            grpBtn.NewLabelVisible = false;
                    }
                }
            }
        }

        internal void preparePanel() {
            GroupButton grpButton;
            int groupIndex;

            // Group buttons come first, skipping groups whose tools are all hidden; ungrouped tool
            // buttons follow.
            foreach (var g in App.Tools.Groups) {
                if (App.Tools.AreAllToolsInGroupHidden(g)) continue;

                grpButton = new GroupButton();
                grpButton.Text = g.name;
                grpButton.Image = g.image;
                grpButton.Width = 56;
                if (!string.IsNullOrEmpty(g.description)) {
                    grpButton.ToolTip = g.description;
                }

                // One child is discounted before taking the position within a row of four; with
                // one child already present, the first group button gets (1-1)%4 = 0 and a left
                // margin of 26, the next three get 14.
                groupIndex = (wrapPanel.Children.Count - 1) % 4;
                grpButton.Margin = new Thickness(groupIndex == 0 ? 26 : 14, 8, 14, 8);
                grpButton.Group = g;
                grpButton.Checked += groupButtonChecked;
                grpButton.NewLabelVisible = g.showNewLabel;

                wrapPanel.Children.Add(grpButton);
            }
            ImagedButton imagedBtn;
            Thickness margin;
            // Only tools with a null or empty group become top-level buttons; each one that starts
            // a row by the same count rule gets 12 extra left margin.
            foreach (var t in App.Tools.Tools.Where(x => string.IsNullOrEmpty(x.group))) {
                if (App.Tools.HiddenTools.Contains(t)) continue;
                imagedBtn = prepareToolButton(t);
                if ((wrapPanel.Children.Count - 1) % 4 == 0) {
                    margin = imagedBtn.Margin;
                    margin.Left += 12;
                    imagedBtn.Margin = margin;
                }
                wrapPanel.Children.Add(imagedBtn);
            }
        }

        internal void updateLibraryActiveIcons() {
            ToolInfo tool;
            ImagedButton imagedBtn;
            // Refreshes only the activity circle of top-level tool buttons, skipping group
            // buttons, then rebuilds the group panel.
            for (int i = 0; i < wrapPanel.Children.Count; ++i) {
                if (wrapPanel.Children[i] as GroupButton != null) {
                    continue;
                }
                imagedBtn = wrapPanel.Children[i] as ImagedButton;
                if (imagedBtn != null) {
                    tool = imagedBtn.Tool;
                    if (tool != null) {
                        imagedBtn.CircleVisible = tool.state == ToolStates.Active || tool.state == ToolStates.InProgress;
                    }
                }
            }
            updatePermanentGroupState();
        }

        /// <summary>
        /// Unlike the parameterless overload, this also refreshes a top-level button's image; a
        /// grouped tool only has its button in the group panel updated.
        /// </summary>
        internal void updateLibraryActiveIcons(ToolInfo tool) {
            ImagedButton imagedBtn;

            // A null or empty-string group means a top-level button.
            if (string.IsNullOrEmpty(tool.group)) {
                imagedBtn = wrapPanel.Children.FirstOrDefault<ImagedButton>(x => { return x.Tool == tool; });
                if (imagedBtn != null) {
                    imagedBtn.Image = tool.image;
                    imagedBtn.CircleVisible = tool.state == ToolStates.Active || tool.state == ToolStates.InProgress;
                }
            } else {
                updatePermanentGroupState(tool);
            }
        }

        internal void animateHeight() {
            mainPanel.animateHeight();
        }
    }
}
