/*
 * Paints the text of the input value box just to the left of the current suggestion item, using
 * the font of that item's output value block. update stores the item and invalidates the visual,
 * OnRender does the drawing, and refresh repeats the last update. Nothing is drawn when no item is
 * set or the value box is empty, and the adorner ignores hit testing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ToolboxCommon;

namespace UnitConverter.Controls
{
    class ItemAdorner: Adorner
    {
    	SuggestionItem _curItem;
        public ItemAdorner(UIElement element): base(element)
		{
			IsHitTestVisible = false;
		}
        internal void refresh()
        {
        	update(_curItem);
        }
        internal void update(SuggestionItem item)
        {
        	_curItem = item;
            InvalidateVisual();
        }
        protected override void OnRender(DrawingContext ctx)
        {
	        if (_curItem == null)
	        	return;
	        var vbox = MainPanel.InputBox.ValueBox;
	        if (vbox.Text == "")
		        return;
	        var textBlock = _curItem.outValueBlock;
	        var tf = new Typeface(textBlock.FontFamily, textBlock.FontStyle, 
				                     textBlock.FontWeight, textBlock.FontStretch);
	        var dpi = VisualTreeHelper.GetDpi(_curItem).PixelsPerDip;
	        var formattedText = Helper.makeFormattedText(vbox.Text, tf, textBlock.FontSize, dpi, Theme.Current.Foreground);
	        try
	        {
	            // The item's top-left corner, one pixel down, is mapped through screen coordinates
	            // into adorner space, and the text is shifted left so that it ends 4 pixels before
	            // that point.
	            var pt = new Point(0, 1);
	            pt = _curItem.PointToScreen(pt);
	            pt = PointFromScreen(pt);
	            pt.X -= formattedText.Width + 4;
	            ctx.DrawText(formattedText, pt);
	        }
	        catch{}
        }
    }
}
