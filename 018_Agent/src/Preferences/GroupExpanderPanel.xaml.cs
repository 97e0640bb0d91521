/*
 * A WPF user control for one tool group in the preferences UI. The constructor copies the group's
 * name and image from a GroupInfo into dependency properties for the XAML to bind, then styles the
 * show-in-UI checkbox for the dark theme. The panel does not expand or check anything itself.
 * Clicks on the expander toggle and presses on the checkbox are passed out through two events, and
 * each one carries the panel itself, so a single handler can serve many panels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon;

namespace Agent.Preferences
{
    public partial class GroupExpanderPanel : UserControl
    {
        #region Events

        public delegate void GroupCheckedHandler(object sender, GroupExpanderPanel group);
        public event GroupCheckedHandler OnGroupChecked;

        public delegate void ToggleClickedHandler(object sender, GroupExpanderPanel group);
        public event ToggleClickedHandler OnToggleButtonClicked;

        #endregion

        public static readonly DependencyProperty GroupNameProperty =
                DependencyProperty.Register("GroupName", typeof(string),
                    typeof(GroupExpanderPanel), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Typed bool? so it can hold null as well as true or false; it starts as true until the
        /// panel's owner sets it.
        /// </summary>
        public static readonly DependencyProperty ShowInUIProperty =
               DependencyProperty.Register("ShowInUI", typeof(bool?),
                   typeof(GroupExpanderPanel), new UIPropertyMetadata(true));

        public static readonly DependencyProperty GroupIconProperty =
            DependencyProperty.Register("GroupIcon", typeof(ImageSource),
                typeof(GroupExpanderPanel), new UIPropertyMetadata(null));

        public GroupExpanderPanel(GroupInfo group)
        {
            InitializeComponent();
            this.GroupName = group.name;
            this.GroupIcon = group.image;

            setUIKitProperties();
        }

        /// <summary>
        /// A plain CLR property, so unlike the dependency properties here it raises no change
        /// notice to bindings.
        /// </summary>
        public bool IsSelected { get; set; }

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        public bool? ShowInUI
        {
            get { return (bool?)GetValue(ShowInUIProperty); }
            set { SetValue(ShowInUIProperty, value); }
        }

        public ImageSource GroupIcon
        {
            get { return (ImageSource)GetValue(GroupIconProperty); }
            set { SetValue(GroupIconProperty, value); }
        }

        /// <summary>
        /// Must run after InitializeComponent, because chkShowInUI is only assigned there.
        /// </summary>
        void setUIKitProperties()
        {
           ThemeUIKitHelper helper = new ThemeUIKitHelper(Theme.Dark);
           helper.SetCheckboxProperties(chkShowInUI);
        }

        private void toggleExpand_Click(object sender, RoutedEventArgs e)
        {
            if (OnToggleButtonClicked != null)
            {
                OnToggleButtonClicked(sender, this);
            }
        }

        /// <summary>
        /// As a PreviewMouseDown handler it runs on the tunnelling pass, before the checkbox
        /// handles the press, so subscribers see the checked state from before the click; any mouse
        /// button raises the event.
        /// </summary>
        private void chkShowInUI_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (OnGroupChecked != null)
            {
                OnGroupChecked(sender, this);
            }
        }

    }
}
