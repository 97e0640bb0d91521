/*
 * Tag filter button for the library view. It uses the "MainView.TagButton" template, and its
 * marker is shown only for the New tag. When checked it logs a ChangeFilter event naming the tag
 * and filters the library to that tag. Being a RadioButton, checking one tag in a group unchecks
 * the others, so only the newly chosen tag triggers filtering.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;
using Agent.Views;

namespace Agent.UI
{
    public class TagButton : RadioButton
    {
        public static DependencyProperty IsHighlightedProp = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(TagButton));
        public Boolean IsHighlighted
        {
            get { return (Boolean)GetValue(IsHighlightedProp); }
            set { SetValue(IsHighlightedProp, value); }
        }

        public static DependencyProperty IsMarkerVisibleProp = DependencyProperty.Register("IsMarkerVisible", typeof(bool), typeof(TagButton));
        public Boolean IsMarkerVisible
        {
            get { return (Boolean)GetValue(IsMarkerVisibleProp); }
            set { SetValue(IsMarkerVisibleProp, value); }
        }

        public ToolTag ToolTag { get; set; }

        public TagButton()
        {
            // FindResource throws if the key cannot be resolved, so the template resource must be
            // reachable from this element.
            this.Template = FindResource("MainView.TagButton") as ControlTemplate;
        }

        public TagButton(String title, ToolTag tag) : this()
        {
            Content = title;
            ToolTag = tag;
            IsMarkerVisible = (tag == ToolTag.New);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            String name = ToolTag.ToString();
            String evt = "ChangeFilter";
            var par = new CEPDictionary();
            par.Add("Filter", name);
            // The event is logged before the filter is applied, with the tag's enum name as the
            // Filter value.
            CEP.log(evt, null, par);
            LibraryView.filterByTag(ToolTag);
        }
    }
}
