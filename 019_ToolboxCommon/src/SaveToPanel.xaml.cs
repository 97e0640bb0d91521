/*
 * Shows the icon and last path segment of the folder set through SaveLocationPath, plus a link
 * that starts the agent component with its show-preferences parameter. Each change to the property
 * runs OnPropertyChanged, which refreshes the icon and name from shell folder info.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>
    /// Interaction logic for SaveToPanel.xaml
    /// </summary>
    public partial class SaveToPanel : UserControl
    {
        /// <summary>
        /// Changes to this property are caught in OnPropertyChanged by its registered name.
        /// </summary>
        public static readonly DependencyProperty SaveLocationPathProp = DependencyProperty.Register("SaveLocationPath", typeof(string), typeof(SaveToPanel));

        public PreferencesOutputFolders OutFolderType { get; set; }

        public SaveToPanel()
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.Visibility = Visibility.Visible;
        }

        private void linkToPreferences_Click(object sender, RoutedEventArgs e)
        {
            OpenPreferences();
        }


        public string SaveLocationPath { get { return (string)GetValue(SaveLocationPathProp); } set { SetValue(SaveLocationPathProp, value); } }


        private void OpenPreferences()
        {
            Utils.runToolboxComponent(Defines.AgentExeName, new string[] { Defines.AgentShowPrefenecesParam });
        }


        /// <summary>
        /// Leaves the previous icon and name in place when no info or no Path comes back. The name
        /// is the last segment, so C:\Out\Music shows Music.
        /// </summary>
        private void UpdateFolderAndIcon()
        {
            var fInfo = Win32Api.getFolderInfo(SaveLocationPath);

            if (fInfo != null && fInfo.Path != null)
            {
                fileIcon.Source = fInfo.Icon;
                folderName.Text = System.IO.Path.GetFileName(fInfo.Path);
            }
        }
        /// <summary>
        /// The name compared here must match the name registered for SaveLocationPathProp.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == "SaveLocationPath")
            {
                UpdateFolderAndIcon();
            }
        }
    }
}
