/*
 * Abstract WPF control that pairs a value edit box with a unit edit box and links both back to
 * itself as owner. Subclasses supply caret movement, moving to the next control and behavior on
 * leaving; the base editing hooks do nothing. Showing a unit stores it, refreshes both boxes'
 * adorners and passes it to MainPanel, while updating values refreshes the edit panel and notifies
 * the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UnitConverter.Controls {
  public abstract partial class SmartEditBox : UserControl {
    internal const double WIDTH_FOR_EMPTY = 20.0;

    internal ValueEditBox ValueBox => _valueBox;
    internal UnitEditBox UnitBox => _unitBox;

    internal abstract ControlUsages Usage { get; }

    internal abstract void moveCaretRight(TextBox ed);
    internal abstract void moveCaretLeft(TextBox ed);
    internal abstract void moveNextControl(TextBox ed);
    internal abstract void finalizeOnLeave();

    protected internal Unit Unit { get; protected set; }

    internal virtual double Value => ValueBox.Value;

    /// <summary>
    /// InitializeComponent must run first, since it creates _valueBox and _unitBox before they get
    /// their owner.
    /// </summary>
    public SmartEditBox() : base() {
      InitializeComponent();
      this._valueBox.Owner = this;
      this._unitBox.Owner = this;
    }

    internal void showAdorner() {
      ValueBox.showAdorner();
      UnitBox.showAdorner();
    }

    internal void hideAdorner() {
      ValueBox.hideAdorner();
      UnitBox.hideAdorner();
    }

    internal virtual void focusValueBox(bool caretToEnd) {
    }

    internal virtual void processValueFromUnitString(string valueStr) { }

    internal virtual void insertUnitChars(string unitChars) { }

    internal virtual void deleteUnitChar() { }

    internal virtual void previewUnit(Unit unit, double value = 0.0) {
      showUnit(unit);
    }

    /// <summary>
    /// Stores the unit first, then refreshes both adorners and hands the unit to MainPanel.
    /// </summary>
    internal void showUnit(Unit unit) {
      Unit = unit;
      ValueBox.updateAdorner();
      UnitBox.updateAdorner();
      MainPanel.showUnit(this, unit);
    }

    internal virtual void updateValues(string filter = null) {
      MainPanel.updateEditsPanel();
      UCApp.MainWnd.onUserInput();
    }

    /// <summary>
    /// With applySymbol, a null unit puts an empty string in the unit box, and all of its text is
    /// selected.
    /// </summary>
    internal void selectUnit(Unit unit, bool applySymbol) {
      if(applySymbol) {
        UnitBox.changeText(unit?.Symbol ?? "", 0);
        UnitBox.SelectAll();
      }
      showUnit(unit);
    }

    internal virtual bool checkUnitControls() => true;

    internal void updateVisual() {
      UpdateLayout();
    }

    private void controlGotFocus(object sender, RoutedEventArgs e) {
      // The sender is passed as null when it is not a FrameworkElement.
      MainPanel.onControlActivated(this, sender as FrameworkElement);
    }

    internal virtual void focusControl() {
      MainPanel.showUnit(this, Unit);
    }
  }
}
