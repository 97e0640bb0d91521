using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace UnitConverter.Controls
{
    /// <summary>
    /// What the value and unit boxes of a SmartEditBox share: text set from code without the user
    /// handlers, the keys that move between the boxes and through the list, and a hint drawn after
    /// the text in an adorner.
    /// </summary>
    public abstract class EditBox : TextBox
    {
        private readonly HintAdorner _adorner;
        private bool _silent;

        internal SmartEditBox Owner { get; set; }

        /// <summary>
        /// Text drawn after the box's own text; none when null.
        /// </summary>
        internal virtual string Hint => null;

        internal virtual Brush HintBrush => Brushes.Gray;

        protected EditBox()
        {
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
            MinWidth = SmartEditBox.WIDTH_FOR_EMPTY;
            _adorner = new HintAdorner(this);
            TextChanged += (s, e) => { if (!_silent) onUserText(); updateAdorner(); };
        }

        /// <summary>
        /// The user changed the text (typing, pasting, or code that acts for the user).
        /// </summary>
        protected abstract void onUserText();

        /// <summary>
        /// Sets the text as the program's own change: the box's handlers don't run.
        /// </summary>
        internal void changeText(string text, int caret = 0)
        {
            _silent = true;
            Text = text;
            CaretIndex = Math.Max(0, Math.Min(caret, Text.Length));
            _silent = false;
        }

        internal void updateText()
        {
            updateAdorner();
        }

        internal void updateVisual()
        {
            UpdateLayout();
            updateAdorner();
        }

        internal void focusControl()
        {
            Focus();
            Keyboard.Focus(this);
        }

        internal void showAdorner()
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null && _adorner.Parent != layer)
            {
                (_adorner.Parent as AdornerLayer)?.Remove(_adorner);
                layer.Add(_adorner);
            }
        }

        internal void hideAdorner()
        {
            (_adorner.Parent as AdornerLayer)?.Remove(_adorner);
        }

        internal void updateAdorner()
        {
            _adorner.InvalidateVisual();
        }

        /// <summary>
        /// Up and Down move through the suggestions, Enter goes on to the next box.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    MainPanel.processArrowKeys(e.Key);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    Owner.moveNextControl(this);
                    e.Handled = true;
                    break;
                case Key.Right:
                    if (CaretIndex == Text.Length && SelectionLength == 0)
                    {
                        Owner.moveCaretRight(this);
                        e.Handled = true;
                    }
                    break;
            }
            if (!e.Handled)
                base.OnPreviewKeyDown(e);
        }

        private class HintAdorner : Adorner
        {
            private readonly EditBox _box;

            internal HintAdorner(EditBox box) : base(box)
            {
                _box = box;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext ctx)
            {
                string hint = _box.Hint;
                if (string.IsNullOrEmpty(hint))
                    return;
                var text = Helper.makeFormattedText(hint, _box, _box.FontSize, _box.HintBrush);
                Rect end = _box.GetRectFromCharacterIndex(_box.Text.Length);
                double x = end.IsEmpty ? _box.Padding.Left + 2 : end.Right;
                ctx.DrawText(text, new Point(x, (_box.ActualHeight - text.Height) / 2));
            }
        }
    }
}
