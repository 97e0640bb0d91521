/*
 * Lays out children in rows like a wrap panel, then shifts each row sideways by the free space
 * left in it so rows sit at the left, centre or right. Only arrangement is replaced: measuring
 * stays with WrapPanel, and changing the alignment property forces a new arrange.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>
    /// A WrapPanel whose rows follow HorizontalContentAlignment (left, center or right).
    /// </summary>
    public class AlignableWrapPanel : WrapPanel
    {
        /// <summary>
        /// Defaults to Right, so a panel that never sets the property right-aligns its rows.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(AlignableWrapPanel),
                new FrameworkPropertyMetadata(HorizontalAlignment.Right, FrameworkPropertyMetadataOptions.AffectsArrange));

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double y = 0;
            int start = 0;
            while (start < InternalChildren.Count)
            {
                double rowWidth = 0, rowHeight = 0;
                int end = start;
                for (; end < InternalChildren.Count; ++end)
                {
                    var size = InternalChildren[end].DesiredSize;
                    // The end > start test puts at least one child on every row, even one wider
                    // than the panel; without it start would never advance and the loop would not
                    // end.
                    if (end > start && rowWidth + size.Width > finalSize.Width)
                        break;
                    rowWidth += size.Width;
                    rowHeight = System.Math.Max(rowHeight, size.Height);
                }

                // Example: a row 200 wide in a panel 300 wide gives x = 50 for Center and 100 for
                // Right.
                double x = HorizontalContentAlignment == HorizontalAlignment.Center ? (finalSize.Width - rowWidth) / 2 :
                           HorizontalContentAlignment == HorizontalAlignment.Right ? finalSize.Width - rowWidth : 0;
                for (int i = start; i < end; ++i)
                {
                    var child = InternalChildren[i];
                    // A row can be wider than the panel only when it holds a single oversized
                    // child; x is then negative for Center or Right, and clamping to 0 keeps that
                    // child's left edge inside.
                    child.Arrange(new Rect(System.Math.Max(0, x), y, child.DesiredSize.Width, rowHeight));
                    x += child.DesiredSize.Width;
                }
                y += rowHeight;
                start = end;
            }
            return finalSize;
        }
    }
}
