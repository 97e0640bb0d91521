/*
 * Displays the read-only result of a conversion: the value box can't be edited or tabbed into, and
 * only the unit box takes input. Typing in the unit box filters the result suggestions, shows the
 * selected conversion's target unit and value, and lines the suggestion list up under this
 * control. updateDigitsView adds decimal digits until the panel's width limit is reached. Leaving
 * the control passes the selected conversion back to the input box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace UnitConverter.Controls
{
  public class ResultControl: SmartEditBox
  {
    public ResultControl() : base()
    {
      ValueBox.IsTabStop = false;
      ValueBox.IsReadOnly = true;
      UnitBox.Visibility = Visibility.Visible;
      Binding bi = new Binding("Foreground");
      bi.Source = Theme.Current;
      // Keeps the unit box adorner in the current theme's foreground color.
      UnitBox.SetBinding(UnitEditBox.AdornerBrushProp, bi);
      IsVisibleChanged += onVisibleChanged;
    }

    void onVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      UnitBox.updateAdorner(); //we need that for proper font size of measured text if box was hidden at that time
    }

    internal override ControlUsages Usage { get => ControlUsages.ForResult; }
    internal override double Value { get => _value; }
    double _value;

    internal void showValue(double value, Unit unitTo)
    {
      _value = value;
      selectUnit(unitTo, false);
      updateDigitsView(_value);
    }

    internal override void updateValues(string filter = null)
    {
      if (filter == null)
        filter = UnitBox.Text;
      MainPanel.Suggestions.updateResultList(filter);
      Conversion conv = MainPanel.updateSelection();
      showUnit(conv?.UnitTo);
      if (conv == null || string.IsNullOrEmpty(conv.ValueString))
        ValueBox.Text = " - ";
      else
        updateDigitsView(conv.Value);
      // Runs at Render priority so the screen positions reflect the layout that was just updated.
      // The control's left edge, in the suggestion list's coordinates, becomes the list's indent.
      this.Dispatcher.Invoke(() =>
      {
        Point p = new Point(0, 0);
        p = _contentGrid.PointToScreen(p); // position of the result control
        p = MainPanel.Suggestions.PointFromScreen(p);
        MainPanel.Suggestions.Indent = p.X;
      }, System.Windows.Threading.DispatcherPriority.Render);
      base.updateValues();
    }

    internal override void focusControl()
    {
      base.focusControl();
      UnitBox.SelectAll();
      UnitBox.focusControl();
    }

    internal override void moveCaretRight(TextBox ed)
    {
// do nothing, result control is last control
    }

    internal override void moveCaretLeft(TextBox ed)
    {
      MainPanel.InputBox.focusControl();
    }

    /// <summary>
    /// Clears the result unit filter and moves back to the input unit, with its text selected for
    /// replacement.
    /// </summary>
    internal override void moveNextControl(TextBox ed)
    {
      UnitBox.changeText("");
      MainPanel.InputBox.UnitBox.SelectAll();
      MainPanel.InputBox.UnitBox.focusControl();
    }

    internal override void finalizeOnLeave()
    {
      Conversion conv = MainPanel.getSelectedConv();
      if (conv != null)
      {
        MainPanel.InputBox.selectUnit(conv.UnitFrom, false);
        MainPanel.showResult(conv);
        MainPanel.InputBox.UnitBox.SelectAll();
      }
    }

    internal void updateDigitsView(double value)
    {
      double maxWidth = MainPanel.getMaxControlsWidth() - 16; // scrollbar width
      // For 12345.6, Log10 is about 4.09, so the limit is 4 + 4 = 8 and 6 and 7 digits are tried.
      // Small magnitudes are raised to the minimum of 7.
      int limit = (int)Math.Floor(Math.Abs(Math.Log10(value))) + 4; // digits before dot + dot + 3 after dot
      if (limit < 7)
        limit = 7;
      for(int digits = 6; digits < limit; digits++)
      {
        string text = Units.valueToString(value, digits, Unit?.IsCurrency ?? false, false);
        ValueBox.changeText(text, text.Length);
        updateVisual();
        // Stops at the first precision that makes the panel wider than allowed.
        if (MainPanel.Instance.getControlsWidth() > maxWidth)
          break;
      }
    }
    internal override void previewUnit(Unit unit, double value = 0)
    {
      base.previewUnit(unit, value);
      updateDigitsView(value);
    }

  }
}
