/*
 * Drives the source side of a conversion: a value box plus a visible unit box whose text filters
 * the main panel's suggestion list. Each edit to the unit re-runs the selection in MainPanel,
 * which shows or hides the result and the chosen source unit. Arrow and next-control moves pass
 * focus between the value box, the unit box and the result box. When focus leaves, an empty value
 * is filled and the selected conversion is applied once more.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using ToolboxCommon;
using ToolboxCommon.Controls;
using UnitConverter.Properties;

namespace UnitConverter.Controls
{
	public class InputControl: SmartEditBox
	{
		#region Constructor

		public InputControl()
		{
			// The unit box is kept visible but skipped by Tab; it is reached through focusControl
			// and the arrow handlers instead.
			UnitBox.IsTabStop = false;
			UnitBox.Visibility = Visibility.Visible;
		}
		#endregion

		#region Overrides

		internal override ControlUsages Usage
		{
			get { return ControlUsages.ForInputValue; }
		}

		/// <param name="caretToEnd">If true, moves the caret to the end of the value.</param>
		internal override void focusValueBox(bool caretToEnd)
		{
			if (caretToEnd)
			{
				ValueBox.CaretIndex = ValueBox.Text.Length;
			}
			ValueBox.focusControl();
		}

		internal override void processValueFromUnitString(string valueStr)
		{
			ValueBox.Text += valueStr;
		}

		internal override void insertUnitChars(string unitChars)
		{
			UnitBox.insertFrontChars(unitChars);
			UnitBox.focusControl();
		}

		internal override void deleteUnitChar()
		{
			if (UnitBox.Text != "")
			{
				// Characters are removed from the front, matching insertFrontChars, so "km"
				// becomes "m"; focus returns to the unit box only while some text is left.
				UnitBox.changeText(UnitBox.Text.Substring(1));
				if (UnitBox.Text.Length > 0)
				{
					UnitBox.focusControl();
					UnitBox.updateText();
				}
			}

			// Runs even when the unit box was already empty, so the suggestions and result are
			// refreshed on every delete.
			updateInputPart();
		}

		internal override bool checkUnitControls()
		{
			// An empty unit box fails the check before the base rules are asked, so focus and
			// right-arrow moves stay in the value box.
			if (UnitBox.Text == "")
			{
				return false;
			}
			return base.checkUnitControls();
		}

		internal override void updateValues(string filter = null)
		{
			ValueBox.updateVisual();
			updateInputPart();
			base.updateValues();
		}
		#endregion

		internal bool isEmpty
		{
			get { return ValueBox.Text == "" && UnitBox.Text == ""; }
		}

		#region UI

		void updateInputPart()
		{
			string unitStr = UnitBox.Text;
			// Suggestions are filtered by both the unit text and the current value; the selection
			// made from that list decides whether a result is shown.
			MainPanel.Suggestions.updateList(unitStr, ValueBox.Value);
			Conversion conv = MainPanel.updateSelection();
			if (conv != null)
			{
				MainPanel.showUnit(this, conv.UnitFrom);
				showUnit(conv.UnitFrom);
				// With a conversion found but both boxes empty, the unit is still shown while the
				// result stays hidden.
				if (isEmpty)
				{
					MainPanel.hideResult();
				}
				else
				{
					MainPanel.showResult(conv);
				}
			}
			else
			{
				MainPanel.hideResult();
				MainPanel.showUnit(this, null);
			}

			// Queued at Render priority so the grid's ActualWidth is laid out; the list is
			// indented to 8 units left of the first column's right edge, converted into the
			// suggestion list's coordinates.
			Dispatcher.Invoke(() =>
			{
				Point p = new Point(_contentGrid.ColumnDefinitions[0].ActualWidth - 8d, 0d);
				p = _contentGrid.PointToScreen(p);
				p = MainPanel.Suggestions.PointFromScreen(p);
				MainPanel.Suggestions.Indent = p.X;
			}
			, System.Windows.Threading.DispatcherPriority.Render);
		}

		internal override void focusControl()
		{
			base.focusControl();
			if (checkUnitControls())
			{
				UnitBox.SelectAll();
				UnitBox.focusControl();
				return;
			}

			ValueBox.focusControl();
		}
		#endregion

		#region User input

		internal override void moveCaretRight(TextBox ed)
		{
			if (ed == ValueBox && checkUnitControls())
			{
				UnitBox.focusControl();
				UnitBox.CaretIndex = 0;
				return;
			}
			moveNextControl(ed);
		}

		internal override void moveCaretLeft(TextBox ed)
		{
			ValueBox.CaretIndex = ValueBox.Text.Length;
			ValueBox.focusControl();
		}

		internal override void moveNextControl(TextBox ed)
		{
			// Without a selected conversion the move is ignored; otherwise the result unit box is
			// cleared before it takes focus.
			if (MainPanel.getSelectedConv() == null)
			{
				return;
			}
			MainPanel.ResultBox.UnitBox.changeText("");
			MainPanel.ResultBox.focusControl();
		}

		internal override void finalizeOnLeave()
		{
			Conversion conv = MainPanel.getSelectedConv();

			if (ValueBox.Text == "")
			{
				ValueBox.Text = "3"; // show something in an empty box
			}

			if (conv != null)
			{
				selectUnit(conv.UnitFrom, true);
				MainPanel.showResult(conv);
				MainPanel.ResultBox.UnitBox.changeText(""); // looks simplier
			}
		}
		#endregion
	}
}
