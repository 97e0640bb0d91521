/*
 * Hosts the converter's input box, result box, equals sign, suggestions list and full-name label,
 * and exposes the live instance's controls through static properties so other controls can drive
 * the panel with static calls. Whenever a conversion is chosen (suggestion click, arrow keys, unit
 * popup, swap button), it sets the input unit, shows the result, records the pair in
 * Favorites.LastUsed and refits the font. ActiveControl decides which suggestion list is shown and
 * where the full unit name appears. The constructor must run before any static member is used,
 * because the static control references are null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using ToolboxCommon;

namespace UnitConverter.Controls
{
  public partial class MainPanel : UserControl
  {
    /// <summary>
    /// Upper bound when updateFonts grows the font; MIN_FONT_SIZE is the lower bound when it
    /// shrinks.
    /// </summary>
    internal const double DEFAULT_FONT_SIZE = 26;
    internal const double MIN_FONT_SIZE = 14;

    /// <summary>
    /// Assigned in the constructor, so the most recently constructed panel is the one all static
    /// members act on.
    /// </summary>
    internal static MainPanel Instance { get; private set;}

    internal static InputControl InputBox { get; private set; }
    internal static ResultControl ResultBox { get; private set; }
    internal static Grid ValuesPanel { get; private set; }
    internal static TextBlock FullnameBox { get; private set; }
    internal static SuggestionsList Suggestions { get; private set; }
    /// <summary>
    /// Starts as InputBox and is changed only by activateInputPart; its Usage selects the
    /// suggestion list, column layout and full-name anchor.
    /// </summary>
    internal static SmartEditBox ActiveControl { get; private set; }
    internal static Conversion LastUsedConv { get; private set; }

    public MainPanel()
    {
      Instance = this;

      InitializeComponent();

      ValuesPanel = _valuesPanel;
      InputBox = _inputValue;
      ResultBox = _resultValue;
      Suggestions = _suggestions;
      FullnameBox = _fullNameBox;

      ActiveControl = InputBox;

      // The Loaded handler hides the result and equals sign once, so the panel starts with only
      // the input box shown.
      Loaded += onLoaded;
      Units.CurrencyChanged += onCurrencyChanged;
    }

    void onLoaded(object sender, RoutedEventArgs e)
    {
      // Unsubscribes first so a later Loaded event does not hide a result that is already shown.
      Loaded -= onLoaded;
      hideResult();
    }

    internal static void hideAdorners()
    {
      InputBox.hideAdorner();
      ResultBox.hideAdorner();
      Suggestions.hideAdorner();
    }

    internal static void showAdorners()
    {
      InputBox.showAdorner();
      ResultBox.showAdorner();
      Suggestions.showAdorner();
    }

    internal static void updateEditsPanel()
    {
      Instance.updateFonts();
    }

    /// <summary>
    /// Shrinks the font in 0.5 steps while the edit row is wider than the limit; only if it never
    /// shrank, grows it back toward the default while the row stays 16 below the limit. Example:
    /// limit 480 gives a growth target of 464, so the row settles between 464 and 480 and does not
    /// flip between the two loops.
    /// </summary>
    internal void updateFonts()
    {
      // Refreshes the boxes before the first width check and again after every step below.
      updateVisual();

      bool something_changes = false;
      double max_width = getMaxControlsWidth();
      double good_width = max_width - 16; //margin from both sides
      while (FontSize > MIN_FONT_SIZE && getControlsWidth() > max_width)
      {
        FontSize -= 0.5;
        something_changes = true;
        updateVisual();
      }

      // Growing is skipped after any shrink, so one call never shrinks and then regrows.
      if (!something_changes)
        while (FontSize < DEFAULT_FONT_SIZE && getControlsWidth() < good_width)
        {
          FontSize += 0.5;
          updateVisual();
        }

      // Deferred so the label is positioned after layout has applied the new font size.
      Utils.execInDispatcher(delegate()
      {
        UpdateLayout();
        updateFullnamePos();
      });
    }

    internal static double getMaxControlsWidth()
    {
      // Leaves 20 units of the main window's actual width free.
      return UCApp.MainWnd.ActualWidth - 20;
    }

    #region _fullNameBox

    /// <summary>
    /// Ignores boxes that are not active; the label stays empty while the result is hidden, and a
    /// null unit also gives empty text.
    /// </summary>
    internal static void showUnit(SmartEditBox sender, Unit unit)
    {
      if (sender == ActiveControl)
      {
        if ( ResultBox.IsVisible)
          FullnameBox.Text = unit?.Name ?? "";
        else
          FullnameBox.Text = "";

        updateFullnamePos();
      }
    }

    /// <summary>
    /// Aligns the label's left edge with the input's unit box or the result's value box, mapping
    /// the point through screen coordinates into _valuesPanel space.
    /// </summary>
    internal static void updateFullnamePos()
    {
      Point pos = new Point();
      switch (ActiveControl.Usage)
      {
        case ControlUsages.ForInputValue:
          pos = ActiveControl.UnitBox.PointToScreen(pos);
          break;
        case ControlUsages.ForResult:
          pos = ActiveControl.ValueBox.PointToScreen(pos);
          break;
      }

      pos = Instance._valuesPanel.PointFromScreen(pos);
      FullnameBox.Margin = new System.Windows.Thickness(pos.X, 5, 0, 5);
    }

    #endregion // _fullNameBox

    /// <summary>
    /// Redraws the result digits, refits the fonts, then re-indents the suggestions at their
    /// current indent.
    /// </summary>
    internal static void updateOnResize()
    {
      ResultBox.updateDigitsView(ResultBox.Value);
      Instance.updateFonts();
      Suggestions.updateIndents(Suggestions.Indent);
    }

    internal void updateVisual()
    {
      _inputValue.updateVisual();
      _resultValue.updateVisual();
    }

    /// <summary>
    /// Sum of both boxes' widths including their left and right margins, plus the equals block;
    /// updateFonts compares this with the width limit.
    /// </summary>
    internal double getControlsWidth()
    {
      double in_value_w = _inputValue.Margin.Left + _inputValue.Margin.Right + _inputValue.ActualWidth;
      double res_value_w = _resultValue.Margin.Left + _resultValue.Margin.Right + _resultValue.ActualWidth;

      return in_value_w + _eqBlock.ActualWidth + res_value_w;
    }

    #region edits panel stuff

    /// <summary>
    /// Collapses the result and equals sign together and clears the result's unit.
    /// </summary>
    internal static void hideResult()
    {
      Instance._resultValue.Visibility = Instance._eqBlock.Visibility = Visibility.Collapsed;
      ResultBox.selectUnit(null, true);
    }

    /// <summary>
    /// The conversion is dereferenced, so callers must pass a non-null one.
    /// </summary>
    internal static void showResult(Conversion conversion)
    {
      Instance._resultValue.Visibility = Instance._eqBlock.Visibility = Visibility.Visible;
      ResultBox.showValue(conversion.Value, conversion.UnitTo);
    }

    /// <summary>
    /// After hover previews, restores the selected conversion (or the first one), showing its
    /// result only when the input has a value, and removes the adorner.
    /// </summary>
    private void onSuggestionsMouseLeave(object sender, MouseEventArgs e)
    {
      Conversion conv = getSelectedConv();
      if (conv != null)
      {
        InputBox.selectUnit(conv.UnitFrom, false);
        if (!InputBox.isEmpty)
          showResult(conv);
      }

      Suggestions.updateAdorner(null);
    }

    /// <summary>
    /// Highlights that arrive without real mouse movement are dropped; otherwise the hovered
    /// conversion is previewed without committing, with the adorner shown only while the input box
    /// is active.
    /// </summary>
    internal static void onItemHighlight(SuggestionItem item)
    {
      if (!Suggestions.isMouseMoved())
        return;

      Suggestions.resetMousePos(false);
      Instance.previewConversion(item.Conv);

      Suggestions.updateAdorner(ActiveControl.Usage == ControlUsages.ForInputValue ? item : null);
    }

    /// <summary>
    /// The input shows the source unit with value 0, the result shows the target unit with the
    /// converted value.
    /// </summary>
    void previewConversion(Conversion conv)
    {
      InputBox.previewUnit(conv.UnitFrom, 0);
      ResultBox.previewUnit(conv.UnitTo, conv.Value);
      updateEditsPanel();
    }

    internal static void processArrowKeys(Key key)
    {
      switch (key)
      {
        case Key.Up:
          moveListSelection(-1);
          break;
        case Key.Down:
          moveListSelection(1);
          break;
      }
    }

    /// <summary>
    /// Steps from the selected index by diff, skipping group rows. Example: rows [group, A, B] with
    /// A selected and diff -1 reach index 0 (a group), then -1, so the first item is chosen; with B
    /// selected and diff +1 the index 3 is clamped back to 2. An unselected list starts at index 0
    /// without stepping. The chosen item is then committed like a click.
    /// </summary>
    internal static void moveListSelection(int diff)
    {
      if (Suggestions.Conversions.Count > 0)
      {
        SuggestionItem selected = Suggestions.SelectedItem;

        int sel_ind = 0;
        if (selected != null)
        {
          sel_ind = Suggestions.Source.IndexOf(selected);
          if (sel_ind >= 0)
          {
            sel_ind += diff;
            while (sel_ind >= 0 && sel_ind < Suggestions.Source.Count )
            {
              if (!Suggestions.Source[sel_ind].IsGroup)
                break;

              sel_ind += diff;
            }
              
            if ( sel_ind >= Suggestions.Source.Count)
              sel_ind = Suggestions.Source.Count - 1;
          }
        }

        if ( sel_ind < 0)
          selected = Suggestions.getFirstItem();
        else
          selected = Suggestions.Source[sel_ind];

        selectSuggestionItem(selected, true);
        if ( ActiveControl.Usage == ControlUsages.ForInputValue)
          Suggestions.updateAdorner(selected);
        // Resets the stored mouse position after keyboard navigation.
        Suggestions.resetMousePos(true);
        Favorites.LastUsed = new UnitPair(selected.Conv);
        InputBox.selectUnit(selected.Conv.UnitFrom, false);
        showResult(selected.Conv);
        updateEditsPanel();
      }
    }

    /// <summary>
    /// Selects first, then scrolls to whatever the list reports as selected.
    /// </summary>
    internal static void selectSuggestionItem(SuggestionItem si, bool suppressEvents = false)
    {
      Suggestions.selectItem(si, suppressEvents);
      Suggestions.scrollIntoView(Suggestions.SelectedItem);
    }

    /// <summary>
    /// Switches only when a different edit box becomes active.
    /// </summary>
    internal static void onControlActivated(SmartEditBox smartEdit, FrameworkElement control)
    {
      if (ActiveControl != smartEdit)
        Instance.activateInputPart(smartEdit);
    }

    #endregion //edits panel stuff

    /// <summary>
    /// The leaving box is finalized before ActiveControl changes, the current pair is recorded,
    /// then the suggestions are rebuilt for the new box.
    /// </summary>
    void activateInputPart(SmartEditBox newPart)
    {
      ActiveControl.finalizeOnLeave();
      ActiveControl = newPart;

      Conversion selected = getSelectedConv();
      if (selected != null)
      {
        Favorites.LastUsed = new UnitPair(selected);
      }

      updateSuggestionsList();
    }

    /// <summary>
    /// Input mode gives the equals column the free space and collapses the column after the result;
    /// result mode does the reverse. Layout is run synchronously before the active box refreshes
    /// its values with the filter, then once more through the dispatcher afterwards.
    /// </summary>
    private void updateSuggestionsList(string filter = null)
    {
      switch (ActiveControl.Usage)
      {
        case ControlUsages.ForInputValue:
          _forEqColumn.Width = new GridLength(1, GridUnitType.Star);
          _afterResultColumn.Width = new GridLength(0);
          Suggestions.reset();
          Suggestions.updateList("", InputBox.Value);
          updateSelection();
          break;

        case ControlUsages.ForResult:
          _forEqColumn.Width = GridLength.Auto;
          _afterResultColumn.Width = new GridLength(1, GridUnitType.Star);
          Suggestions.reset();
          Suggestions.updateResultList("");
          updateSelection();
          break;
      }

      Dispatcher.Invoke(new Action(UpdateLayout));

      ActiveControl.updateValues(filter);

      Utils.execInDispatcher(new Action(UpdateLayout));
    }

    /// <summary>
    /// Quietly selects the first item when conversions exist but nothing is selected; returns null
    /// for an empty list.
    /// </summary>
    internal static Conversion updateSelection()
    {
      Conversion conv = getSelectedConv();
      if (conv != null && Suggestions.SelectedItem == null)
        Suggestions.selectItem(Suggestions.getFirstItem(), true);

      return conv;
    }

    /// <summary>
    /// Falls back to the first item's conversion when nothing is selected.
    /// </summary>
    internal static Conversion getSelectedConv()
    {
      SuggestionItem combo_box_sel = Suggestions.SelectedItem;
      if (combo_box_sel != null)
        return combo_box_sel.Conv;

      return Suggestions.getFirstItem()?.Conv;
    }

    /// <summary>
    /// A null selection is ignored; when the input box is active, focus moves on after committing.
    /// </summary>
    internal void onSuggestionsSelChanged(SuggestionItem si)
    {
      if (si == null)
        return;

      Favorites.LastUsed = new UnitPair(si.Conv);

      InputBox.selectUnit(si.Conv.UnitFrom, true);
      showResult(si.Conv);
      updateEditsPanel();

      if (ActiveControl.Usage == ControlUsages.ForInputValue)
        InputBox.moveNextControl(null);
    }

    private void focusInputMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      InputBox.focusControl();
    }

    private void focusResultMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      ResultBox.focusControl();
    }

    #region Unit selector

    /// <summary>
    /// For the input box, keeps the current result unit if a conversion to it exists, else takes
    /// the first of the sorted conversions (First throws on an empty list). For the result box,
    /// takes the conversion in the result list whose target is the chosen unit. Both clear the
    /// result's unit text and focus it.
    /// </summary>
    internal static void selectUnitFromPopup(ControlUsages usage, Unit unit)
    {
      Suggestions.resetMousePos(true);
      Suggestions.reset();

      switch (usage)
      {
        case ControlUsages.ForInputValue:
          InputBox.selectUnit(unit, true);

          List<Conversion> list = Units.getConversionsForUnit(InputBox.Value, unit, "");

          Conversion with_target = list.FirstOrDefault(x => x.UnitTo == ResultBox.Unit);

          if (with_target == null)
          {
            List<Conversion> sorted = Units.sortUnits(list, false);
            with_target = sorted.First();
          }

          showResult(with_target);
          ResultBox.UnitBox.changeText("", 0);
          Favorites.LastUsed = new UnitPair(with_target);
          Suggestions.updateResultList("");
          Suggestions.selectItem(Suggestions.Source.findItem(with_target.UnitFrom, with_target.UnitTo), true);
          ResultBox.UnitBox.focusControl();
          break;

        case ControlUsages.ForResult:
          Suggestions.updateResultList("");
          Conversion the_same = Suggestions.Conversions.FirstOrDefault(x => x.UnitTo == unit);
          ResultBox.UnitBox.changeText("", 0);
          showResult(the_same);
          Favorites.LastUsed = new UnitPair(the_same);
          Suggestions.selectItem(Suggestions.Source.findItem(the_same.UnitFrom, the_same.UnitTo), true);
          ResultBox.UnitBox.SelectAll();
          ResultBox.UnitBox.focusControl();
          break;
      }
    }

    /// <summary>
    /// For the result box the popup also receives the input unit.
    /// </summary>
    private void fullNameBoxClick(object sender, MouseButtonEventArgs e)
    {
      switch (ActiveControl.Usage)
      {
        case ControlUsages.ForInputValue:
          UnitSelector.showPopup(ActiveControl.Usage, ActiveControl.Unit, null);
          break;
        case ControlUsages.ForResult:
          UnitSelector.showPopup(ActiveControl.Usage, ActiveControl.Unit, InputBox.Unit);
          break;
      }
    }

    #endregion // Unit selector

    /// <summary>
    /// Recomputes the shown result from the current units, updates every listed conversion, then
    /// refreshes the values of the list visuals already created.
    /// </summary>
    void onCurrencyChanged()
    {
      if (InputBox.Unit != null && ResultBox.Unit != null)
        showResult(new Conversion(InputBox.Value, new UnitPair(InputBox.Unit, ResultBox.Unit)));

      foreach (Conversion item in Suggestions.Conversions)
        item.update();

      Suggestions.Source?.executeForCachedVisuals(x => x.updateValue(false));
    }

    internal static void update()
    {
      InputBox.ValueBox.updateValue();
      InputBox.updateValues(null);
    }

    /// <summary>
    /// Swaps the input and result units; does nothing unless both are set, and rebuilds the
    /// suggestions with an empty filter.
    /// </summary>
    void eqButtonClick(object sender, RoutedEventArgs e)
    {
      Unit in_unit = InputBox.Unit;
      Unit with_unit = ResultBox.Unit;
      if (in_unit == null || with_unit == null)
        return;

      Favorites.LastUsed = new UnitPair(with_unit, in_unit);
      InputBox.selectUnit(with_unit, true);
      ResultBox.selectUnit(in_unit, true);

      updateSuggestionsList("");
    }

  }
}
