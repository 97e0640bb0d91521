/*
 * Shows an available update and lets the user install it now or postpone it. On load, the Argument
 * is parsed as a JSON object: its first key becomes the version and its value the download path. A
 * missing or non-object argument closes the panel. Install passes the path to UpdaterLogic, and
 * Later changes the preferences that schedule the next showing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using static ToolboxCommon.UpdaterLogic;

namespace Agent.Overlays
{
    /// <summary>
    /// Interaction logic for UpdaterOverlayPanel.xaml
    /// </summary>
    public partial class UpdaterOverlayPanel : OverlayPanel
    {
        internal override OverlayPanels OverlayType => OverlayPanels.UpdaterView;
        private string downloadFilePath { get; set; }
        private string version { get; set; }
        public UpdaterOverlayPanel()
        {
            InitializeComponent();
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            if (Argument == null)
            {
                closeClicked();
                return;
            }
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            if (!(serializer.DeserializeObject(Argument.ToString()) is IDictionary<string, object> deserializedDict))
            {
                closeClicked();
                return;
            }

            // Only the first entry of the object is read; any further entries are ignored.
            version = deserializedDict.FirstOrDefault().Key;
            txtVersion.Text = string.Format(Agent.Properties.Strings.version, version);
            downloadFilePath = deserializedDict.FirstOrDefault().Value.ToString();
        }

        private void btnUpdateClicked(object sender, RoutedEventArgs e)
        {
            var logic = new ToolboxCommon.UpdaterLogic(downloadFilePath);
            logic.installUpdate(UpdateBehavior.Interactive);
        }

        private void btnLaterClicked(object sender, RoutedEventArgs e)
        {
            // MinValue means no postponement is pending, so the first Later sets a date seven days
            // ahead, and the next Later records this version and clears the date.
            if (App.Prefs.NextDateToShowUpdate == System.DateTime.MinValue)
                App.Prefs.NextDateToShowUpdate = System.DateTime.Now.AddDays(7);
            else
            {
                App.Prefs.LastVersionUpdaterOverlay = version;
                App.Prefs.NextDateToShowUpdate = System.DateTime.MinValue; // resetting
            }
            closeClicked();
        }

        internal override bool closeOverlayOnClick(object element)
        {
            // Returning false keeps a click on any element from closing this overlay.
            return false;
        }
    }
}
