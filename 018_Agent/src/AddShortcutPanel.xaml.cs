/*
 * Overlay panel where the user picks a tool in a combo box, types a key combination for it, and
 * then adds, replaces or removes that tool's entry in Shortcuts. Key handlers on the shortcut box
 * record _key and _modifiers. Each change rebuilds the box text and decides again whether the add
 * button is enabled. Choosing a tool loads its existing shortcut into that state, or clears it,
 * and switches between the add and edit buttons. Saving checks whether the combination belongs to
 * another tool. If it does, the error text is shown and the panel grows; otherwise Shortcuts and
 * any open preferences panel are updated and the overlay closes.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using ToolboxCommon;

using Agent.Overlays;
using Agent.Views;

namespace Agent
{
    public partial class AddShortcutPanel : OverlayPanel
    {
        /// <summary>
        /// Time between proceed and the base overlay actually being shown.
        /// </summary>
        private static readonly TimeSpan SHOW_DELAY = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Non-null only while a delayed show is pending; proceed uses this to ignore repeated
        /// calls.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer    _timer;
        /// <summary>
        /// Key.None in _key means no non-modifier key has been captured, either because only
        /// modifiers were pressed or because the state was reset.
        /// </summary>
        private ModifierKeys                                _modifiers;
        private Key                                         _key;

        // -----------------------------------------------------------
        internal override OverlayPanels OverlayType { get { return OverlayPanels.AddShortcutView; } }
        // -----------------------------------------------------------
        public ToolInfo             ToolShortcut
        {
            // The null entry in the list, or no selection, reads as null here.
            get { return toolsCombo.SelectedItem as ToolInfo; }
            set { toolsCombo.SelectedItem = value; }
        }
        // -----------------------------------------------------------
        public                      AddShortcutPanel()
        {
            InitializeComponent();
            prepareToolsBox();
        }
        private void                prepareToolsBox()
        {
            // The agent tool comes first, then a null entry, then every other tool sorted by
            // toolName.
            var             toolList = new System.Collections.Generic.List<ToolInfo>();

            toolList.Clear();
            toolList.Add(ToolsCenter.AgentToolInfo);
            toolList.Add(null);
            toolList.AddRange(ToolsCenter.Tools.OrderBy(x => x.toolName));

            toolsCombo.ItemsSource = toolList;
            // Selects the tool passed in Argument; any Argument that is not a ToolInfo clears the
            // selection.
            ToolShortcut = Argument as ToolInfo;
        }
        internal void               showEmpty()
        {
            // A null tool id resets the captured combination and shows the add and cancel buttons.
            showAddOrEditPanel(null);
        }
        // -----------------------------------------------------------
        private void                OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Scrolling into view is allowed only while Up or Down is held; in every other case
            // the request is marked handled so the view does not jump.
            if (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up))
            {
                return;
            }
            e.Handled = true;
        }
        /// Opens a ComboBox drop-down on pressing the Returm or space keys
        private void                comboBox_KeyDown(object sender, KeyEventArgs e)
        {
            ComboBox                key = sender as ComboBox;
            
            // Return and Space open the drop-down; other keys keep their default handling.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                key.IsDropDownOpen = true;
            }
        }
        internal override void      proceed()
        {
            // Does nothing if a delayed show is already pending or the panel is already shown.
            if ((_timer != null) || IsShown)
            {
                return;
            }
            // The inner panel becomes visible at once, but base.proceed runs only after
            // SHOW_DELAY.
            shortcutPanel.Visibility = Visibility.Visible;
            _timer = new System.Windows.Threading.DispatcherTimer()
                                        {
                                            Interval = SHOW_DELAY,
                                            IsEnabled = true
                                        };
            _timer.Tick += (s, e) =>
                        {
                            // The timer is killed before base.proceed so the tick runs only once.
                            killTimer();
                            base.proceed();
                        };
        }
        internal override void      hide()
        {
            // A pending delayed show is cancelled so it cannot show the overlay again after it was
            // hidden or shown directly.
            killTimer();
            base.hide();
        }
        internal override bool      show()
        {
            killTimer();
            return base.show();
        }
        internal override bool      closeOverlayOnClick(object element)
        {
            // Clicks never close this overlay; only cancel, save, add and remove close it.
            return false;
        }
        private void                killTimer()
        {
            _timer?.Stop();
            _timer = null;
        }
        private void                shortcutBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Global shortcuts are unregistered while the box has focus, so pressing an existing
            // combination is recorded instead of triggered; they are registered again here.
            Shortcuts.register();
        }
        private void                shortcutBoxGotFocus(object sender, RoutedEventArgs e)
        {
            Shortcuts.unregister();
        }
        private void                shortcutBoxTextChanged(object sender, TextChangedEventArgs e)
        {      
            // The typed text is always replaced by the string for the captured combination, so
            // ordinary characters never remain in the box.
            _shortcutBox.Text = prepareShortcutText();
            clearShortcut.IsEnabled = !string.IsNullOrEmpty(_shortcutBox.Text);
            _errorText.Visibility = Visibility.Collapsed;
            addShortcut.IsEnabled = checkCanCreateShortcut();
        }
        private string              prepareShortcutText()
        {
            return Shortcut.getHotKeyString(_modifiers, _key);
        }
        private void                shortcutBoxKeyDown(object sender, KeyEventArgs e)
        {
            // A modifier key leaves _key at None, while any other key becomes _key; modifiers come
            // from the live keyboard state. For example, pressing Ctrl then K gives None plus
            // Control, then K plus Control.
            excludeModifiers(e.Key);
            _modifiers = e.KeyboardDevice.Modifiers;
            updateShortcutInfo();
        }
        private void                shortcutBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Modifiers are refreshed on release only while no non-modifier key is recorded.
            // Releasing Ctrl after Ctrl+K keeps Control, but releasing Ctrl alone clears it.
            if (_key == Key.None)
            {
                _modifiers = e.KeyboardDevice.Modifiers;
                updateShortcutInfo();
            }
        }
        private void                excludeModifiers(Key key)
        {
            switch (key)
            {
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftCtrl:
                case Key.LeftShift:
                case Key.RightCtrl:
                case Key.RightShift:
                case Key.LWin:
                case Key.RWin:
                    _key = Key.None;
                    break;
                default:
                    _key = key;
                    break;
            }
        }
        private void                updateShortcutInfo()
        {
            _shortcutBox.Text = prepareShortcutText();
            addShortcut.IsEnabled = checkCanCreateShortcut();
        }
        private bool                checkCanCreateShortcut()
        {
            // While Alt is held, WPF reports Key.System as the event key, so Alt on its own with
            // that key is rejected.
            if (_key == Key.System && (_modifiers == ModifierKeys.Alt))
            {
                return false;
            }
            // A combination needs a non-modifier key and at least one modifier, so for example a
            // plain F5 is rejected.
            return (_key != Key.None) && (_modifiers != ModifierKeys.None);
        }
        /// <summary>
        /// Returns true when the combination was stored or already belongs to the selected tool. It
        /// returns false with the error shown when another tool owns the combination, and false
        /// without the error when there is no key or no tool.
        /// </summary>
        private bool                setOrEditShortcut()
        {
            if (_key == Key.None)
            {
                return false;
            }
            Shortcut        tmp = Shortcuts.find(_key, _modifiers);

            _errorText.Visibility = Visibility.Collapsed;
            if (tmp == null)
            {
                if (ToolShortcut == null)
                {
                    return false;
                }
                // The combination is free: a tool with no shortcut gets a new one, and a tool that
                // already has one gets it replaced.
                Shortcut        crt = Shortcuts.find(ToolShortcut.toolID);
                if (crt == null)
                {
                    Shortcut    shortcut = Shortcuts.add(ToolShortcut.toolID, _key, _modifiers);

                    // PrefsPanel is non-null only while the preferences view is current, and its
                    // list is kept in step with the change.
                    if (PrefsPanel != null)
                    {
                        PrefsPanel.addToolShortcut(shortcut.toolID);
                    }
                }
                else
                {
                    Shortcuts.replace(crt, _key, _modifiers);
                    if (PrefsPanel != null)
                    {
                        PrefsPanel.updateToolShortcut(crt.toolID);
                    }
                }
                return true;
            }
            // The combination is owned by a tool other than the selected one.
            if (tmp.toolID != ToolShortcut?.toolID)
            {
                _errorText.Visibility = Visibility.Visible;
                return false;
            }
            // The combination already belongs to this tool, so nothing changes.
            return true;
        }
        /// <summary>
        /// Runs the same conflict check as setOrEditShortcut, adds checkCanCreateShortcut, and
        /// leaves Shortcuts unchanged.
        /// </summary>
        private bool                isShortcutValid()
        {
            _errorText.Visibility = Visibility.Collapsed;
            if (_key == Key.None)
            {
                return false;
            }
            if (!checkCanCreateShortcut())
            {
                return false;
            }
            Shortcut        tmp = Shortcuts.find(_key, _modifiers);

            if (tmp != null)
            {
                if (tmp.toolID != ToolShortcut?.toolID)
                {
                    _errorText.Visibility = Visibility.Visible;
                    return false;
                }
            }
            return true;
        }
        private void                cancelClick(object sender, RoutedEventArgs e)
        {
            closeClicked();
            killTimer();
        }
        private void                toolsComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing the null entry gives a null id, which resets the panel to its empty add
            // state.
            showAddOrEditPanel(ToolShortcut?.toolID);
        }
        private void                showAddOrEditPanel(string toolId)
        {
            if (toolId == null)
            {
                addShortcut.Visibility = cancel.Visibility = Visibility.Visible;
                removeShortcut.Visibility = editShortcut.Visibility = Visibility.Collapsed;
                _key = Key.None;
                _modifiers = ModifierKeys.None;
                _shortcutBox.Text = "";
                return;
            }
            // A tool without a shortcut opens in add mode with a cleared combination.
            Shortcut        shortcut = Shortcuts.find(toolId);

            if (shortcut == null)
            {
                removeShortcut.Visibility = editShortcut.Visibility = Visibility.Collapsed;
                addShortcut.Visibility = cancel.Visibility = Visibility.Visible;
                _key = Key.None;
                _modifiers = ModifierKeys.None;
                _shortcutBox.Text = "";
                return;
            }
            // A tool with a shortcut opens in edit mode, loading its key and modifiers and showing
            // its hot key string.
            Visibility      v = Visibility.Visible;
            cancel.Visibility = removeShortcut.Visibility = editShortcut.Visibility = v;
            addShortcut.Visibility = Visibility.Collapsed;
            _key = shortcut.key;
            _modifiers = shortcut.modifier;
            _shortcutBox.Focus();
            _shortcutBox.ForceCursor = true;
            _shortcutBox.Text = shortcut.hotKeyString;
        }
        private void                saveShortcutClick(object sender, RoutedEventArgs e)
        {
            // The edit path checks validity before changing anything, so a combination without
            // modifiers, or Alt with Key.System, is rejected here.
            if (!isShortcutValid())
            {
                increaseHeightForError();
                return;
            }
            saveShortcutInfoAndClose();
        }
        private void                addShortcutClick(object sender, RoutedEventArgs e)
        {
            saveShortcutInfoAndClose();
        }
        private void                saveShortcutInfoAndClose()
        {
            killTimer();
            // The overlay closes unless the failure was a conflict; failing because there is no
            // key or no tool still closes it.
            if (!setOrEditShortcut() && _errorText.Visibility == Visibility.Visible)
            {
                increaseHeightForError();
                return;
            }
            closeClicked();
        }
        private void                increaseHeightForError()
        {
            // A fixed height of 220 leaves room for the error text; nothing here restores the
            // earlier height.
            Height = 220;
        }
        private void                clearShortcutClick(object sender, RoutedEventArgs e)
        {
            // Resets the captured combination and disables add until a new valid combination is
            // typed.
            addShortcut.IsEnabled = false;
            _key = Key.None;
            _modifiers = ModifierKeys.None;
            _shortcutBox.Text = "";
        }
        private void                removeShortcutClick(object sender, RoutedEventArgs e)
        {
            Shortcut        shortcut = Shortcuts.find(ToolShortcut?.toolID);

            if (shortcut != null)
            {
                // Removes the selected tool's shortcut and clears the selection; the overlay
                // closes even if the tool had no shortcut.
                Shortcuts.remove(shortcut, true);

                if (PrefsPanel != null)
                {
                    PrefsPanel.removeToolShortcut(ToolShortcut);
                }
                ToolShortcut = null;
            }
            closeClicked();
        }
        private void                onLoaded(object sender, RoutedEventArgs e)
        {
            // The tools are read after the main view (and this panel) is built.
            prepareToolsBox();
            // Runs again after loading because the tool list is only available once the main view
            // is built.
            if (Argument != null)
            {
                ToolShortcut = Argument as ToolInfo;
            }
        }
        /// <summary>
        /// Non-null only while the current view is a PreferencesPanel.
        /// </summary>
        private PreferencesPanel    PrefsPanel { get { return ViewsManager.CurrentPanel as PreferencesPanel; } }
    }
}
