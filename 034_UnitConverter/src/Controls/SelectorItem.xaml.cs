/*
 * A checkable row in the unit selector, built either from a unit, which gives a label with its
 * symbol, or from a category, which leaves Unit null and so IsUnit false. A click reports the row
 * to the enclosing UnitSelector.
 */
using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;

namespace UnitConverter.Controls
{
  public partial class SelectorItem : UserControl
  {
    internal Unit Unit { get; private set;}
    internal string ID { get; private set; }
    internal string Text { get { return _text.Text; } }
    internal bool IsUnit { get { return Unit != null; } }

    public SelectorItem()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Label example: a unit named "Metre" with ClearSymbol "m" gives "Metre (m)"; an empty symbol
    /// leaves just the name. unit must be non-null.
    /// </summary>
    internal static SelectorItem fromUnit(Unit unit)
    {
      SelectorItem item = new SelectorItem()
      {
        Unit = unit,
        ID = unit.ID
      };

      string label = unit.Name;
      if (!string.IsNullOrEmpty(unit.ClearSymbol))
        label += string.Format(" ({0})", unit.ClearSymbol);

      item._text.Text = label;

      return item;
    }

    internal static SelectorItem fromCategory(UnitCategory category)
    {
      SelectorItem item = new SelectorItem()
      {
        ID = category.ID,
        _text = { Text = category.Name }
      };
      return item;
    }

    internal bool Checked
    {
      get { return _contentBox.IsChecked == true; }
      set { _contentBox.IsChecked = value; }
    }

    /// <summary>
    /// Searches upward from Parent for a UnitSelector; if none is found, the click does nothing.
    /// </summary>
    private void checkClick(object sender, RoutedEventArgs e)
    {
      UnitSelector selector = (Parent as UIElement)?.findParent<UnitSelector>();
      selector?.onItemSelected(this);
    }
  }
}
