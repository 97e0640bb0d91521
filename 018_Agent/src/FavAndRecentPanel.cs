/*
 * Wrapping panel of ImagedButton items, each found or removed by its ToolInfo, that can mark one
 * item with a visible delimiter and reports how many rows its items fill.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using ToolboxCommon;

namespace Agent
{
    public class FavAndRecentPanel : WrapPanel
    {
        public FavAndRecentPanel()
        {
            VerticalAlignment = VerticalAlignment.Top;
        }

        private ImagedButton _lastDelimetered;

        internal void setDelimeter(int position)
        {
            // Clears the previous mark first, so at most one button shows a delimiter at a time.
            if (_lastDelimetered != null)
            {
                _lastDelimetered.IsDelimeterVisible = false;
                _lastDelimetered = null;
            }
            // A negative position, one past the end, or the last item itself leaves no delimiter
            // shown.
            if (position >= 0 && position < Children.Count - 1)
            {
                _lastDelimetered = Children[position] as ImagedButton;
                _lastDelimetered.IsDelimeterVisible = true;
            }
        }

        internal ImagedButton this[ToolInfo tool]
        {
            get { return UIElementExtensions.FirstOrDefault<ImagedButton>(Children, x => x.Tool == tool); } 
        }

        internal void remove(ToolInfo tool)
        {
            UIElementExtensions.Remove<ImagedButton>(Children, x => x.Tool == tool);
        }

        /// <summary>
        /// Both add and insert reset the label margin to zero before placing the button.
        /// </summary>
        internal ImagedButton add(ImagedButton btn)
        {
            btn.LabelMargin = new Thickness();
            Children.Add(btn);
            return btn;
        }

        internal ImagedButton insert(int idx,ImagedButton btn)
        {
            btn.LabelMargin = new Thickness();
            Children.Insert(idx, btn);
            return btn;
        }

        internal int rowsCount
        {
            get
            {
                // Ceiling division of the item count by the row width: 7 items at 5 per row give 1
                // full row plus a remainder of 2, so 2 rows; an empty panel gives 0.
                int res = Children.Count / ToolsCenter.MAX_TOOLS_IN_ROW;
                if(Children.Count % ToolsCenter.MAX_TOOLS_IN_ROW > 0){
                    ++res;
                }
                return res;
            }
        }

    }
}
