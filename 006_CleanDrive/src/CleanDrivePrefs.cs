using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CleanDriveCommon;
using ToolboxCommon;

namespace CleanDrive
{
    [ToolName("CleanDrive")]
    public class CleanDrivePrefs : ToolPreferences
    {
        public static readonly DependencyProperty ItemsStrProp = DependencyProperty.Register("ItemsStr", typeof(string), typeof(CleanDrivePrefs), new PropertyMetadata(""));

        /// <summary>
        /// The categories chosen at the last clean, as their names separated by ';'.
        /// </summary>
        public string ItemsStr { get { return GetValue(ItemsStrProp) as string; } set { SetValue(ItemsStrProp, value); } }

        [DoesNotStoring]
        public List<CleanItemsType> Items
        {
            get
            {
                var items = new List<CleanItemsType>();
                foreach (var name in (ItemsStr ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    if (Enum.TryParse(name, out CleanItemsType item))
                        items.Add(item);
                return items;
            }
            set { ItemsStr = string.Join(";", value.Select(x => x.ToString())); }
        }
    }
}
