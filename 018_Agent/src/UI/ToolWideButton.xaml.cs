/*
 * Wide row button for the library list that shows a tool's name, description, image and a "new"
 * label. It registers itself as a dependent of its ToolInfo; updateToolInfo copies the changed
 * properties and then tells its controller, which may re-sort the row. A side panel with
 * preferences and dashboard toggles appears when the row is selected, or after the mouse rests on
 * it for 200 ms, and hides when the mouse leaves. Tools not supported in Lite are dimmed while the
 * license status is unknown. Dragging past the system drag threshold starts an icon drag of the
 * tool.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ToolboxCommon;
using ToolboxCommon.License;
using Agent.Properties;
using Agent.Views;


namespace Agent.UI
{
    /// <summary>
    /// Interaction logic for ToolWideButton.xaml
    /// </summary>
    public partial class ToolWideButton : InPanelButton, IToolDependent
    {
        internal const float DEFAULT_TOOL_HEIGHT = 64f;

        /// <summary>
        /// Receives clicks, context-menu requests and update notices. It may be null, and every use
        /// checks for that.
        /// </summary>
        internal ToolsButtonsController _controller;

        /// <summary>
        /// Delays showing the side panel on hover, so it does not flash when the mouse merely
        /// passes over the row.
        /// </summary>
        DispatcherTimer _buttonsPanelShowTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };

        static Brush _panelBrushHighlight;
        static Brush _panelBrushSelected;
        static ToolWideButton()
        {
            // Both brushes are taken once from the current theme when the type is first used, and
            // they hold the same brush.
            _panelBrushHighlight = _panelBrushSelected = Theme.Current.ButtonPanelSelected;
        }

        public ToolWideButton()
        {
            InitializeComponent();
            // The timer fires once: it stops itself, then refreshes so the now-hovered row shows
            // its panel.
            _buttonsPanelShowTimer.Tick += (object s, EventArgs e) =>
            {
                _buttonsPanelShowTimer.Stop();
                updateControlsState();
            };
        }

        internal ToolWideButton(ToolInfo ti, ToolsButtonsController controller) : this()
        {
            Tool = ti;
            // Registration pairs with detach, which removes it again. A button that is never
            // detached stays registered with its ToolInfo.
            ti.addDependent(this);
            _controller = controller;
            // Passing ALL fills every field and also gives the controller a chance to insert the
            // button at its sorted place.
            updateToolInfo(ti, ToolsProperties.ALL);
        }

        internal ToolInfo Tool { get; private set; }

        public override IInfoItem ContentItem {
            get { return Tool; }
        }

        public override ImageSource Image
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        public override string LabelText
        {
            get { return _toolName.Text; }
            set { _toolName.Text = value; }
        }

        internal string Description
        {
            get { return _toolDesc.Text; }
            set { _toolDesc.Text = value; }
        }

        internal Boolean IsNewVisible
        {
            get { return _newLabel.Visibility == Visibility.Visible; }
            set { _newLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        internal override void detach()
        {
            // After detach, Tool is null, and members that read Tool.hidePrefsMenu or
            // Tool.licenseApplyInfo would throw if called.
            if (Tool != null)
            {
                Tool.removeDependent(this);
                Tool = null;
            }
        }

        #region Public methods

        internal Boolean IsSelected
        {
            get
            {
                return _button.IsSelected;
            }
            set
            {
                // Refreshing only on a real change avoids redundant panel updates when the same
                // value is set again.
                if (_button.IsSelected != value)
                {
                    _button.IsSelected = value;
                    updateControlsState();
                }
            }
        }

        public void updateLicenseState()
        {
            Boolean isLocked = false;

            // A tool is locked only while the license status is Unknown and the tool lacks the
            // SupportedInLite flag. With any other status nothing is dimmed. Example: status
            // Unknown and no SupportedInLite gives opacity 0.3; otherwise 1.0.
            if (LicenseManager.License.getLicenseStatus() == LicenseStatus.Unknown)
                isLocked = (Tool.licenseApplyInfo & LicenseApplyInfoFlags.SupportedInLite) != LicenseApplyInfoFlags.SupportedInLite;

            Opacity = isLocked ? 0.3 : 1.0;
        }

        /// <summary>
        /// Only the fields whose flags are set in props are copied. The new label, license state
        /// and panel are refreshed on every call.
        /// </summary>
        public void updateToolInfo(ToolInfo tool, ToolsProperties props)
        {
            if ((props & ToolsProperties.ToolName) != 0)
                LabelText = tool.toolName;
            if ((props & ToolsProperties.Description) != 0)
                Description = tool.description;
            if ((props & ToolsProperties.Image) != 0)
                Image = tool.ImageOriginal;
            IsNewVisible = tool.showNewLabel;
            // When the tool loses its New label while the library shows the New tag, re-running
            // the filter collapses this row.
            if (!IsNewVisible && LibraryView.CurrentTag == ToolTag.New)
                LibraryView.filterByTag(ToolTag.New);
            updateLicenseState();
            updateControlsState();
            // Called last, so the controller sees the already updated label when it re-sorts by
            // name.
            if (_controller != null)
                _controller.onToolUpdated(this, props);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == UIElement.IsMouseOverProperty)
            {
                // Entering starts the delay unless it is already running. Leaving cancels it and
                // hides the panel at once.
                if (IsMouseOver)
                {
                    if (!_buttonsPanelShowTimer.IsEnabled)
                        _buttonsPanelShowTimer.Start();
                }
                else
                {
                    _buttonsPanelShowTimer.Stop();
                    updateControlsState();
                }
            }
        }

        internal override void updateControlsState()
        {
            updateButtonsPanel();
        }
        #endregion

        #region Event handlers
        private void prefsButtonClick(object sender, RoutedEventArgs e)
        {
            // With preferences hidden, the event is left unhandled and keeps routing. Otherwise it
            // is marked handled so enclosing elements do not also act on the click.
            if (Tool.hidePrefsMenu)
                return;
            ToolsUtils.showToolPrefs(Tool);
            e.Handled = true;
        }

        Boolean _isInDashButtonHandle;
        /// <summary>
        /// The flag ignores nested calls while the dashboard is being changed. It is cleared before
        /// the final refresh.
        /// </summary>
        private void isInDashButtonClick(object sender, RoutedEventArgs e)
        {
            if (_isInDashButtonHandle)
                return;
            _isInDashButtonHandle = true;
            if (ToolsCenter.Favs.hasTool(Tool))
            {
                ToolsUtils.removeFromDashboard(Tool);
                _isInDashButton.IsChecked = false;
            }
            else
            {
                ToolsUtils.addToDashboard(Tool);
                _isInDashButton.IsChecked = true;
                animateAdd();
                DashboardView.scrollDashboardToEnd();
            }
            e.Handled = true;
            _isInDashButtonHandle = false;
            updateControlsState();
        }

        void parentBtnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu is rebuilt from the controller on every opening, so it reflects the tool's
            // current state. Without a controller there is no menu.
            ContextMenu = _controller != null ? _controller.showContextMenu(Tool) : null;
        }

        private void onParentBtnClick(object sender, RoutedEventArgs e)
        {
            if (_controller != null)
                _controller.buttonClick(Tool);
        }
        #endregion

        #region Public methods
        void updateButtonsPanel()
        {
            var hasFav = ToolsCenter.Favs.hasTool(Tool);
            _isInDashButton.ToolTip = hasFav ? Strings.mainView_removeFromDashboard : Strings.mainView_addToDashboard;
            // Selection alone shows the panel even without hover, using the selected brush.
            if (IsSelected || IsMouseOver)
            {
                _buttonsPanel.Visibility = Visibility.Visible;
                _prefsButton.Visibility = Tool.hidePrefsMenu ? Visibility.Collapsed : Visibility.Visible;
                _isInDashButton.IsChecked = hasFav;
                _buttonsPanel.Background = IsSelected ? _panelBrushSelected : _panelBrushHighlight;
            }
            else
            {
                // When hidden, the checkbox becomes three-state: true for a dashboard tool, null
                // (indeterminate) otherwise, rather than false.
                if (hasFav)
                    _isInDashButton.IsChecked = true;
                else
                    _isInDashButton.IsChecked = null;
                _buttonsPanel.Visibility = Visibility.Collapsed;
            }
        }

        internal void animateAdd(ToolViews dstView = ToolViews.Dashboard)
        {
            MainView.Instance.animateIcon(_image, dstView, true);
        }
        #endregion

        #region Support drag&drop 
        /// <summary>
        /// Press position relative to this button. It is null when no drag can start from the
        /// current press.
        /// </summary>
        Nullable<Point> _dragPoint;
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // No drag origin is recorded while another drag is already running.
            if (DragWindow.InDrag)
            {
                _dragPoint = null;
            }
            else
            {
                _dragPoint = e.GetPosition(this);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (DragWindow.InDrag)
                return;
            if (_dragPoint != null)
            {
                var position = e.GetPosition(this);
                // A move beyond the system minimum drag distance on either axis starts the drag.
                // Clearing the point then keeps one press from starting a second drag.
                if( Math.Abs(position.X - _dragPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _dragPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DragWindow.startIconDrag(Tool, new Point(40,40));
                    _dragPoint = null;
                }
                
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Releasing the button ends any pending drag, so later mouse moves without a press do
            // nothing.
            _dragPoint = null;
        }
        #endregion
    }
}
