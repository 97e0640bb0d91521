/*
 * Exposes a view's panels and text blocks for showing either one value or separate upload and
 * download values.
 */
using System.Windows.Controls;

namespace NetworkUsage
{
    interface ISpeedView
    {
        Panel  OneValuePanel { get; }
        Panel TwoValuesPanel { get; }

        TextBlock OneValueSign { get; }
        TextBlock OneValueText { get; }
        TextBlock UploadValueText { get; }
        TextBlock DownloadValueText { get; }
    }
}
