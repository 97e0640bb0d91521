/*
 * A single-selection list box in which arrow-key navigation wraps from the last entry back to the
 * first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FindDuplicates
{
    public class PopupListBox : ListBox
    {
        public delegate void ItemSelectedHandler( PopupListBox sender, PopupItem item );
        public event ItemSelectedHandler PopupItemSelected;
        
        PopupItem _selected;

		public PopupListBox()
        {
            SelectionMode = SelectionMode.Single;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            KeyboardNavigation.SetDirectionalNavigation( this, KeyboardNavigationMode.Cycle );
        }

        /// <summary>
        /// Separate from the ListBox selection; PopupItem sets it, and every assignment, even of
        /// the same entry, raises PopupItemSelected.
        /// </summary>
        public PopupItem SelectedPopupItem
        {
            get { return _selected; }
            set
            {
                _selected = value;
                if ( PopupItemSelected != null )
                    PopupItemSelected( this, _selected );
            }
        }
    }
}
