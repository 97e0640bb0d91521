/*
 * Chooses the row style for the suggestions list: a SuggestionItem flagged as a group gets the
 * group style, and any other item, including null or a non-SuggestionItem object, gets the normal
 * style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace UnitConverter.Controls
{
    public class ListItemStyleSelector: StyleSelector
    {
        Style _normalStyle, _groupStyle;
        public ListItemStyleSelector()
        {
            // Both styles are resolved once here rather than on every call.
            _normalStyle = Application.Current.FindResource("Suggestions.ListItem") as Style;
            _groupStyle = Application.Current.FindResource("Suggestions.GroupItem") as Style;
        }
        public override Style SelectStyle(Object item, DependencyObject container)
        {
            var sitem = item as SuggestionItem;
            return (sitem != null && sitem.IsGroup) ? _groupStyle : _normalStyle;
        }
    }
}
