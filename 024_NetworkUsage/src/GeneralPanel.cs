/*
 * Builds the networks panel in code: a bold title, a totals line, and a scrolling list of
 * networks. updateNetworks rebuilds the whole list on every call, sorted by name, with inactive
 * networks dimmed, and recomputes the totals over every network passed in. updateGeneralTitle
 * switches the title between the today text and the time of a reset.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NetworkUsage.Properties;

namespace NetworkUsage
{
    /// <summary>
    /// The networks panel: each network's traffic today and the totals.
    /// </summary>
    internal class GeneralPanel : UserControl
    {
        private readonly TextBlock _title = new TextBlock { Text = Strings.general_TodayData, FontWeight = FontWeights.Bold };
        private readonly TextBlock _totals = new TextBlock { Margin = new Thickness(0, 4, 0, 12) };
        private readonly StackPanel _networks = new StackPanel();

        internal GeneralPanel()
        {
            var root = new StackPanel { Margin = new Thickness(12) };
            root.Children.Add(_title);
            root.Children.Add(_totals);
            root.Children.Add(new TextBlock { Text = Strings.general_NetworkPrefs, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
            // The network list scrolls once it grows past 160 units high.
            root.Children.Add(new ScrollViewer { Content = _networks, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 160 });
            Content = root;
            // The totals read zero until the first updateNetworks call.
            showTotals(0, 0);
        }

        internal void updateNetworks(NetworkChannelInfo[] networks)
        {
            _networks.Children.Clear();
            foreach (var n in networks.OrderBy(x => x.Name))
            {
                // Inactive networks are drawn at 0.6 opacity; hovering a row shows its
                // description.
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2), ToolTip = n.Description, Opacity = n.IsActive ? 1.0 : 0.6 };
                var values = new TextBlock { Text = amounts(n.Sent, n.Received) };
                // The values are docked right and added first, so the name, as the last child,
                // fills the remaining width and is trimmed with an ellipsis.
                DockPanel.SetDock(values, Dock.Right);
                row.Children.Add(values);
                row.Children.Add(new TextBlock { Text = n.Name, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(0, 0, 8, 0) });
                _networks.Children.Add(row);
            }
            // The totals include inactive networks; for example, two networks that sent 100 and
            // 250 give a sent total of 350.
            showTotals(networks.Aggregate(0UL, (s, x) => s + x.Sent), networks.Aggregate(0UL, (s, x) => s + x.Received));
        }

        /// <summary>
        /// After a reset the totals count from the time of the reset; on a new day, from midnight.
        /// </summary>
        internal void updateGeneralTitle(bool isResetClicked)
        {
            // "t" is the current culture's short time pattern, and the second format argument is
            // empty.
            _title.Text = isResetClicked ? string.Format(Strings.sinceTime, DateTime.Now.ToString("t"), "") : Strings.general_TodayData;
        }

        private void showTotals(ulong sent, ulong received)
        {
            _totals.Text = amounts(sent, received);
        }

        private static string amounts(ulong sent, ulong received)
        {
            // The up arrow marks sent bytes and the down arrow marks received bytes, each
            // formatted by Observer.amountToString.
            return $"↑ {Observer.amountToString(sent)}   ↓ {Observer.amountToString(received)}";
        }
    }
}
