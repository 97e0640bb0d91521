/*
 * Keeps the selected camera source as a WPF dependency property on the tool's preferences, with
 * "No Camera" as the registered default, and reports whether a camera is chosen.
 */
using System.Windows;

namespace BarcodeReader
{
    [ToolboxCommon.ToolName("BarcodeReader")]
    public class BarcodePrefs : ToolboxCommon.ToolPreferences
    {
        public static readonly DependencyProperty cameraSourceProp = DependencyProperty.Register("cameraSource", typeof(string), typeof(BarcodePrefs), new UIPropertyMetadata("No Camera"));

        public string cameraSource
        {
            get { return (string)this.GetValue(cameraSourceProp); }
            set { this.SetValue(cameraSourceProp, value); }
        }

        /// <summary>
        /// True whenever the stored source differs from App.noCamera, so the default counts as no
        /// camera only while App.noCamera holds that same text.
        /// </summary>
        internal bool hasCamera { get { return cameraSource != App.noCamera; } }
    }
}
