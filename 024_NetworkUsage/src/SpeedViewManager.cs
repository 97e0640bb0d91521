/*
 * Shows a Measurement in any ISpeedView, following the Display and Speed Unit preferences. It
 * shows the two-value panel only for Both with data, otherwise the one-value panel, and puts the
 * warning sign with a zero speed there when there is no measurement. For compact views, the number
 * can be cut to its whole part while keeping the unit text.
 */
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace NetworkUsage
{
    internal static class SpeedViewManager
    {
        internal static void updateView(ISpeedView view, Measurement values, bool showAsDecimal = true)
        {
            // Without data, even Both uses the single panel, because only it has a sign for the
            // warning.
            if (values != null && NUApp.Prefs.DisplayValue == NUPreferences.DisplayValues.Both)
            {
                view.OneValuePanel.Visibility = Visibility.Collapsed;
                view.TwoValuesPanel.Visibility = Visibility.Visible;
            }
            else
            {
                view.OneValuePanel.Visibility = Visibility.Visible;
                view.TwoValuesPanel.Visibility = Visibility.Collapsed;
            }

            if (values == null)//no active networks
            {
                view.OneValueSign.Text = Observer.WarningSign;
                // Zero bytes with a zero interval, which speedToString formats as zero in kilo
                // units of the chosen kind.
                var emptyText = Observer.speedToString(0, System.TimeSpan.Zero);
                view.OneValueText.Text = showAsDecimal? emptyText: getWholeValue(emptyText);
            }
            else
            {
                string sSent = Observer.speedToString(values.Sent, values.Interval);
                string sReceived = Observer.speedToString(values.Received, values.Interval);

                switch (NUApp.Prefs.DisplayValue)
                {
                    case NUPreferences.DisplayValues.Upload:
                        view.OneValueSign.Text = Observer.UploadSign;
                        view.OneValueText.Text = showAsDecimal ? sSent : getWholeValue(sSent);
                        break;
                    case NUPreferences.DisplayValues.Download:
                        view.OneValueSign.Text = Observer.DownloadSign;
                        view.OneValueText.Text = showAsDecimal ? sReceived : getWholeValue(sReceived);
                        break;
                    case NUPreferences.DisplayValues.Both:
                        view.UploadValueText.Text = showAsDecimal ? sSent : getWholeValue(sSent);
                        view.DownloadValueText.Text = showAsDecimal ? sReceived : getWholeValue(sReceived);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// For a text such as "12.5 Mbps", keeps the sign and digits before the first other
        /// character and appends everything from the last space on, giving "12 Mbps"; the fraction
        /// is cut, not rounded.
        /// </summary>
        private static string getWholeValue(string valuetxt)
        {
            int digitsEndingIdx = valuetxt.LastIndexOf(' ');
            // Text without a space has no unit to split off and is returned unchanged.
            if (digitsEndingIdx < 0) return valuetxt;
            string result = "";
            string unitSuffix = valuetxt.Substring(digitsEndingIdx);
            for (int i = 0; i < digitsEndingIdx; i++)
            {
                char ch = valuetxt[i];
                if (ch == '+' || ch == '-') { result += ch.ToString(); continue; }
                if (ch >= '0' && ch <= '9')
                    result += ch.ToString();
                else break;
            }
            return result + unitSuffix;
        }
    }
}
