/*
 * Adds a bindable IsSelected flag to a standard Button, as a dependency property that styles and
 * templates can react to.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Agent.UI
{
    public class ToolWideControlButton : Button
    {
        public static DependencyProperty IsSelectedProp = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ToolWideControlButton));
        public Boolean IsSelected
        {
            get { return (Boolean)GetValue(IsSelectedProp); }
            set { SetValue(IsSelectedProp, value); }
        }

        public ToolWideControlButton()
        {
        }
    }
}
