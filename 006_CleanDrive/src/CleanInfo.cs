/*
 * Groups the brush, the cleaner and the UI item for one cleanup category. Type, NeedElevation and
 * IsChecked are read from the cleaner and UI item on each access, so they always give the current
 * state.
 */
using System;
using System.Windows.Media;

namespace CleanDrive
{
    /// <summary>
    /// Copies of this struct share the same brush, cleaner and UI item objects, so a change made
    /// through one copy's UIItem is seen by every copy.
    /// </summary>
    struct CleanInfo
    {
        internal CleanInfo(Brush brush, CleanerBase cleaner, UICleanItem ui)
        {
            _cleaner = cleaner;
            _uiItem = ui;
            _brush = brush;
        }

        internal Brush Brush
        {
            get
            {
                return _brush;
            }
        }

        internal UICleanItem UIItem
        {
            get
            {
                return _uiItem;
            }
        }

        internal CleanerBase Cleaner
        {
            get
            {
                return _cleaner;
            }
        }

        internal CleanItemsType Type
        {
            get
            {
                return Cleaner.ItemType;
            }
        }

        internal bool NeedElevation
        {
            get
            {
                return UIItem.NeedElevation;
            }
        }

        internal bool IsChecked
        {
            get
            {
                return UIItem.IsChecked;
            }
        }

        Brush _brush;
        UICleanItem _uiItem;
        CleanerBase _cleaner;
    }
}
