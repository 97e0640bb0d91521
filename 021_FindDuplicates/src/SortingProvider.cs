/*
 * Builds the static sort popup: three sort-key items, a null separator and two direction items,
 * each checked according to App.Prefs. processItemSelection routes a picked item by its type,
 * stores the new choice in App.Prefs, updates the checked state of that section only, and raises
 * SortingChanged. Picking the choice that is already current does nothing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ToolboxCommon;

namespace FindDuplicates
{
    /// <summary>
    /// Popup entry for an enum value; its title is the resource string named by the value's
    /// DescriptionAttribute.
    /// </summary>
    class SortPopupItem<T> : SortPopupItemBase where T : struct, IConvertible, IComparable
    {
        internal T Value { get; }

        internal SortPopupItem(T valueType, bool isChecked) : base(extractTitle(valueType), isChecked) 
        { 
            Value = valueType;
        }

        private static string extractTitle(T valueType)
        {
            var                          type  = typeof(T);
            // Enum.GetName requires T to be an enum type; a value without the attribute passes
            // null to getResouceString.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])type.GetField(Enum.GetName(type, valueType)).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return ToolboxApplication.getResouceString(attributes.FirstOrDefault()?.Description);
        }
    }

    class SortCharPopupItem : SortPopupItem<SortCharacteristics>
    {
        internal SortCharPopupItem(SortCharacteristics sortChar) : base(sortChar, App.Prefs.SortType == sortChar) {}
    }

    class SortDirectionPopupItem : SortPopupItem<SortDirections>
    {
        internal SortDirectionPopupItem(SortDirections dir) : base(dir, App.Prefs.SortDirection == dir) {}
    }

    public static class SortingProvider
    {
        public static event Action SortingChanged;

        public static SortPopupItemBase[] Items { get; }

        private static int               _dirsBaseIdx;

        static SortingProvider()
        {
            // A stored direction at or above AscentingBackups is lowered by that value before the
            // direction items read it to set their checked state.
            if (App.Prefs.SortDirection >= SortDirections.AscentingBackups)
            {
                App.Prefs.SortDirection -= SortDirections.AscentingBackups;
            }
            Items = new SortPopupItemBase[]
            {
                new SortCharPopupItem(SortCharacteristics.Name),
                new SortCharPopupItem(SortCharacteristics.Size),
                new SortCharPopupItem(SortCharacteristics.FileType),
                null,  // separator
                new SortDirectionPopupItem(SortDirections.Ascenting),
                new SortDirectionPopupItem(SortDirections.Descenting),
            };
            // Index of the first direction item, 4 with this layout; processSortDir treats every
            // entry from here to the end as a direction item.
            _dirsBaseIdx = Items.findIndex(x => x is SortDirectionPopupItem);
        }

        internal static void processItemSelection(SortPopupItemBase item)
        {
            if (item is SortCharPopupItem charItem)
            {
                processSortChar(charItem.Value);
            }
            else if (item is SortDirectionPopupItem dirItem)
            {
                processSortDir(dirItem.Value);
            }
        }

        private static void processSortDir(SortDirections value)
        {
            if (App.Prefs.SortDirection == value) return;

            App.Prefs.SortDirection = value;
            for (int i = _dirsBaseIdx; i < Items.Length; ++i)
            {
                var item = (SortDirectionPopupItem)Items[i];
                item.IsChecked = item.Value == value;
            }
            SortingChanged?.Invoke();
        }

        private static void processSortChar(SortCharacteristics value)
        {
            if (App.Prefs.SortType == value) return;

            App.Prefs.SortType = value;
            // Stops at the separator or at _dirsBaseIdx, whichever comes first; choosing Size
            // checks index 1 and unchecks 0 and 2.
            for (int i = 0; Items[i] != null && i < _dirsBaseIdx; ++i)
            {
                var item = (SortCharPopupItem)Items[i];
                item.IsChecked = item.Value == value;
            }
            SortingChanged?.Invoke();
        }
    }
}
