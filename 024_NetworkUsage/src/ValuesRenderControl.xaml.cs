/*
 * A WPF control that shows speed measurements by passing itself to SpeedViewManager, exposing its
 * named XAML elements through ISpeedView so the manager can reach its panels and text blocks.
 */
using System.Windows.Controls;

namespace NetworkUsage
{
    /// <summary>
    /// Interaction logic for ValuesRenderControl.xaml
    /// </summary>
    public partial class ValuesRenderControl : UserControl, ISpeedView
    {
        public ValuesRenderControl()
        {
            // Assigns the named XAML elements, so the ISpeedView properties return null until this
            // has run.
            this.InitializeComponent();
        }

        internal void updateValues(Measurement smooth, bool showAsDecimal = true)
        {
            // All drawing is left to the manager.
            SpeedViewManager.updateView(this, smooth, showAsDecimal);
        }

        // Implement ISpeedView
        public Panel OneValuePanel => _oneValueGrid;
        public Panel TwoValuesPanel => _twoValuesGrid;
        public TextBlock OneValueSign => _valueSign;
        public TextBlock OneValueText => _valueTxt;
        public TextBlock UploadValueText => _uploadTxt;
        public TextBlock DownloadValueText => _downloadTxt;
    }
}
