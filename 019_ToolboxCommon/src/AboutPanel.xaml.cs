using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ToolboxCommon
{
    /// <summary>
    /// The About panel of a tool window: the tool's icon, name, version and copyright.
    /// </summary>
    public partial class AboutPanel : UserControl
    {
        public AboutPanel()
        {
            InitializeComponent();
            var entry = Assembly.GetEntryAssembly()?.GetName();
            _toolName.Text = ToolboxApplication.getResouceString("toolName");
            _version.Text = "Version " + entry?.Version;
            _copyright.Text = ToolboxApplication.getResouceString("copyright");
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            if (_toolIcon.Source != null)
                return;
            _toolIcon.Source = Window.GetWindow(this)?.Icon;
            if (_toolIcon.Source == null)
            {
                try
                {
                    // Every tool carries its icon as Images/appIcon.ico.
                    _toolIcon.Source = BitmapFrame.Create(new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly()?.GetName().Name};component/Images/appIcon.ico"));
                }
                catch (Exception ex)
                {
                    Logging.LOG("About panel: no tool icon: " + ex.Message);
                }
            }
        }
    }
}
