/*
 * Recolors every TextBlock inside a list item's content to the theme foreground while the item is
 * selected and either it or the list returned by getParent has focus, and puts the original
 * brushes back otherwise. Selection and focus events all end in toSelectedColor or restoreColors.
 * The original brushes are captured on the first toSelectedColor call and that snapshot is reused
 * afterwards.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon
{
    public class ColorizedListViewItem : ListViewItem
    {
        /// <summary>
        /// Pairs each TextBlock with the Foreground brush it had when first captured.
        /// </summary>
        public class TextBlocksList : List<KeyValuePair<TextBlock, Brush>>
        { }

        private TextBlocksList _colorizedTexts;

        public ColorizedListViewItem()
        {
            Selected += onItemSelected;
            Unselected += onItemUnselected;

            GotFocus += onGotFocus;
            LostFocus += onLostFocus;
        }

        /// <summary>
        /// Returns null here, so by default only the item's own IsFocused counts in onItemSelected;
        /// a subclass that returns its ListView also gets the highlight when the list holds focus.
        /// </summary>
        public virtual ListView getParent()
        {
            return null;
        }

        public void onLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsSelected)
                restoreColors();
        }

        private void onGotFocus(object sender, RoutedEventArgs e)
        {
            if (IsSelected)
            {
                toSelectedColor();
            }
        }

        /// <summary>
        /// Walks the visual tree depth first and yields matches lazily; a TextBlock's own
        /// descendants are searched as well.
        /// </summary>
        public IEnumerable<TextBlock> findControls(DependencyObject depObj)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                if (child is TextBlock)
                    yield return child as TextBlock;

                foreach (TextBlock childOfChild in findControls(child))
                    yield return childOfChild;
            }
        }

        private void onItemSelected(object sender, RoutedEventArgs e)
        {
            onSelected(sender, e);

            // A selection made while neither the item nor its list is focused keeps the original
            // colors.
            if (IsFocused || (getParent() != null && getParent().IsFocused))
            {
                toSelectedColor();
                return;
            }

            restoreColors();
        }

        private void onItemUnselected(object sender, RoutedEventArgs e)
        {
            onUnselected(sender, e);
            restoreColors();
        }

        public void restoreColors()
        {
            if (_colorizedTexts != null)
            {
                foreach (var kvp in _colorizedTexts)
                {
                    kvp.Key.Foreground = kvp.Value;
                }
            }
        }

        public void toSelectedColor()
        {
            // The snapshot is built only once, so TextBlocks that appear in the content later are
            // not in it and are never recolored.
            if (_colorizedTexts == null)
            {
                _colorizedTexts = new TextBlocksList();

                foreach (var textBlock in getTextBlocks())
                {
                    _colorizedTexts.Add(new KeyValuePair<TextBlock, Brush>(textBlock, textBlock.Foreground));
                }
            }

            foreach (var kvp in _colorizedTexts)
            {
                kvp.Key.Foreground = Theme.Current.Foreground;
            }
        }

        public List<TextBlock> getTextBlocks()
        {
            var content = Content as DependencyObject;
            // Content that is not a DependencyObject, such as a plain string, yields an empty
            // list, so nothing is recolored.
            if (content == null)
                return new List<TextBlock>();
            return new List<TextBlock>(findControls(content));
        }

        public virtual void onSelected(object sender, RoutedEventArgs e)
        { }
        public virtual void onUnselected(object sender, RoutedEventArgs e)
        { }
    }

}
