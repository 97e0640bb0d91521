using System.Windows.Input;

namespace UnitConverter.Controls
{
    /// <summary>
    /// The number of a SmartEditBox. Digits are grouped as they are typed; a letter typed here goes
    /// to the front of the unit box. An empty box stands for 1, as the suggestions read then.
    /// </summary>
    public class ValueEditBox : EditBox
    {
        internal double Value { get; private set; } = 1;

        internal void updateValue()
        {
            Value = Text.Trim() == "" ? 1 : Helper.convertToDouble(Text);
        }

        protected override void onUserText()
        {
            int caret = CaretIndex;
            string value = Helper.formatValue(Text, ref caret, out string unitPart);
            changeText(value, caret);
            updateValue();
            unitPart = Helper.trimStart(unitPart);
            if (unitPart != "")
                Owner.insertUnitChars(unitPart);
            else
                Owner.updateValues();
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!IsReadOnly && e.Text.Length > 0 && !Helper.isValueCharacter(e.Text[0]))
            {
                if (!char.IsWhiteSpace(e.Text[0]))
                    Owner.insertUnitChars(e.Text);
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Delete at the end of the number deletes the first letter of the unit.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Delete && !IsReadOnly && CaretIndex == Text.Length && SelectionLength == 0)
            {
                Owner.deleteUnitChar();
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
