using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace UnitConverter.Controls
{
    /// <summary>
    /// The unit text of a SmartEditBox: what the user types filters the units. While it is empty,
    /// the symbol of the owner's unit is drawn in its place in AdornerBrush.
    /// </summary>
    public class UnitEditBox : EditBox
    {
        public static readonly DependencyProperty AdornerBrushProp = DependencyProperty.Register(
            "AdornerBrush", typeof(Brush), typeof(UnitEditBox), new PropertyMetadata(Brushes.Gray));

        public Brush AdornerBrush
        {
            get { return (Brush)GetValue(AdornerBrushProp); }
            set { SetValue(AdornerBrushProp, value); }
        }

        internal override string Hint => Text == "" ? Owner?.Unit?.Symbol : null;

        internal override Brush HintBrush => AdornerBrush;

        protected override void onUserText()
        {
            Owner.updateValues();
        }

        internal void insertFrontChars(string chars)
        {
            Text = chars + Text;
            CaretIndex = chars.Length;
        }

        /// <summary>
        /// A number typed at the start of the input's unit goes to the value.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (Owner.Usage == ControlUsages.ForInputValue && CaretIndex == 0 && e.Text.Length > 0 && Helper.isValueCharacter(e.Text[0]))
            {
                Owner.processValueFromUnitString(e.Text);
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Left at the start of the unit goes back to the number.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Left && CaretIndex == 0 && SelectionLength == 0)
            {
                Owner.moveCaretLeft(this);
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
