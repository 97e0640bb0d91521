/*
 * A WPF user control for one tool's row in the preferences UI. The constructor copies the tool's
 * name, image and ID from a ToolInfo, then applies dark-theme styling to the show-in-UI checkbox.
 * The row holds no settings logic itself. Presses on the option button and on the checkbox are
 * forwarded through two events that hand over the row, so a listener can read toolId and ShowInUI
 * from whichever row raised them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon;

namespace Agent.Preferences
{
    public partial class SingleToolSetting : UserControl
    {
        #region Events

        public delegate void CheckedChangedtHandler(object sender, SingleToolSetting tool);
        public event CheckedChangedtHandler OnCheckedChanged;

        public delegate void SettingsClickedHandler(object sender, SingleToolSetting tool);
        public event SettingsClickedHandler OnSettingsClicked;

        #endregion

        public static readonly DependencyProperty ToolNameProperty =
               DependencyProperty.Register("ToolName", typeof(string), typeof(SingleToolSetting),
                   new UIPropertyMetadata(string.Empty)); 

        /// <summary>
        /// A plain bool here, unlike the nullable ShowInUI on GroupExpanderPanel; it defaults to
        /// true.
        /// </summary>
        public static readonly DependencyProperty ShowInUIProperty =
              DependencyProperty.Register("ShowInUI", typeof(bool),
                  typeof(SingleToolSetting), new UIPropertyMetadata(true));

        public static readonly DependencyProperty ToolIconProperty =
                DependencyProperty.Register("ToolIcon", typeof(ImageSource),
                    typeof(SingleToolSetting), new UIPropertyMetadata(null));  

        public SingleToolSetting(ToolInfo tool)
        {
            InitializeComponent();
            this.ToolName = tool.toolName;
            this.ToolIcon = tool.image;
            this.toolId = tool.toolID;
            setUIKitProperties();
         }

        /// <summary>
        /// A plain CLR property with no dependency property behind it, so setting it changes
        /// nothing on screen by itself.
        /// </summary>
        public bool IsSelected { get; set; }

        public string ToolName
        {
            get { return (string)GetValue(ToolNameProperty); }
            set { SetValue(ToolNameProperty, value); }
        }

        public bool ShowInUI
        {
            get { return (bool)GetValue(ShowInUIProperty); }
            set { SetValue(ShowInUIProperty, value); }
        }

        public ImageSource ToolIcon
        {
            get { return (ImageSource)GetValue(ToolIconProperty); }
            set { SetValue(ToolIconProperty, value); }
        }

        /// <summary>
        /// Not bound to the UI; it is kept so that handlers receiving this row can tell which tool
        /// it stands for.
        /// </summary>
        public string toolId { get; set; }

        /// <summary>
        /// Must run after InitializeComponent, which creates chkShowInUI.
        /// </summary>
        void setUIKitProperties()
        {
            ThemeUIKitHelper helper = new ThemeUIKitHelper(Theme.Dark);
            helper.SetCheckboxProperties(chkShowInUI);
        }
  
        private void optionButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnSettingsClicked != null)
            {
                OnSettingsClicked(sender, this);
            }
        }

        /// <summary>
        /// Runs on the tunnelling left-button press, before the checkbox acts on the click, so
        /// subscribers see the checked state as it was before; other mouse buttons do not raise
        /// OnCheckedChanged.
        /// </summary>
        private void chkShowInUI_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnCheckedChanged != null)
            {
                OnCheckedChanged(sender, this);
            }
        }

    }
}
