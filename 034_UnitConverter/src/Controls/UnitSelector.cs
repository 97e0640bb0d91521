using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace UnitConverter.Controls
{
    /// <summary>
    /// The unit picker that opens under the unit's full name. For the input it lists the categories,
    /// then the units of the one chosen; for the result, the units the input unit converts to. The
    /// box on top filters the units by name or symbol.
    /// </summary>
    public class UnitSelector : UserControl
    {
        private static Popup _popup;

        private readonly ControlUsages _usage;
        private readonly Unit _current;
        private readonly List<Unit> _candidates;
        private readonly TextBox _filter = new TextBox();
        private readonly StackPanel _items = new StackPanel();

        private UnitSelector(ControlUsages usage, Unit current, Unit from)
        {
            _usage = usage;
            _current = current;
            if (from != null)
                _candidates = Units.getUnits(from.CategoryID).Where(x => x != from).ToList();
            var panel = new DockPanel { Width = 260 };
            DockPanel.SetDock(_filter, Dock.Top);
            panel.Children.Add(_filter);
            panel.Children.Add(new ScrollViewer { Content = _items, MaxHeight = 300, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = new Border { Child = panel, BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush, Background = SystemColors.WindowBrush };
            _filter.TextChanged += (s, e) => showFiltered();
            showFiltered();
        }

        internal static void showPopup(ControlUsages usage, Unit current, Unit from)
        {
            if (_popup != null)
                _popup.IsOpen = false;
            var selector = new UnitSelector(usage, current, from);
            _popup = new Popup { Child = selector, PlacementTarget = MainPanel.FullnameBox, Placement = PlacementMode.Bottom, StaysOpen = false };
            _popup.Opened += (s, e) => selector._filter.Focus();
            _popup.IsOpen = true;
        }

        /// <summary>
        /// With no filter text the input's picker starts from the categories.
        /// </summary>
        private void showFiltered()
        {
            if (_filter.Text == "" && _candidates == null)
                show(Units.getCategories("").Select(SelectorItem.fromCategory));
            else
                showUnits(_filter.Text == "" ? _candidates : Units.filterUnits(_filter.Text, _candidates));
        }

        private void showUnits(List<Unit> units)
        {
            show(units.Select(x =>
            {
                var item = SelectorItem.fromUnit(x);
                // Checked before it is shown, so no choice is reported.
                item.Checked = x == _current;
                return item;
            }));
        }

        private void show(IEnumerable<SelectorItem> items)
        {
            _items.Children.Clear();
            foreach (var item in items)
                _items.Children.Add(item);
        }

        internal void onItemSelected(SelectorItem item)
        {
            if (!item.Checked)
                return;
            if (item.IsUnit)
            {
                _popup.IsOpen = false;
                MainPanel.selectUnitFromPopup(_usage, item.Unit);
            }
            else
                showUnits(Units.getUnits(item.ID));
        }
    }
}
