/*
 * Shows the speed in a borderless, topmost window that stays off the taskbar and does not take
 * focus when shown. The window sizes itself to a ValuesRenderControl and has one context-menu
 * item, which quits the tool. Its position comes from the preferences, or from near the work
 * area's bottom-right corner when none is stored. Dragging the window saves its new position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using NetworkUsage.Properties;

namespace NetworkUsage
{
    /// <summary>
    /// A small window that floats above the others and shows the speed; it is dragged with the
    /// mouse, keeps its place in the preferences, and its menu quits the tool.
    /// </summary>
    internal class FloatingWindow : Window
    {
        private readonly ValuesRenderControl _values = new ValuesRenderControl { Margin = new Thickness(8, 4, 8, 4), MinWidth = 90 };

        internal FloatingWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            Background = Theme.Current.WindowBrush;
            Foreground = Theme.Current.Foreground;
            Content = _values;
            var exit = new MenuItem { Header = Strings.floating_exit };
            exit.Click += (s, e) => NUApp.quit();
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(exit);

            var pos = NUApp.Prefs.getFloatingPosition();
            if (pos.HasValue)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = pos.Value.X;
                Top = pos.Value.Y;
            }
            else
            {
                // Example: with a work area whose right edge is 1920 and bottom is 1040, the
                // window opens at Left 1780, Top 960.
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = SystemParameters.WorkArea.Right - 140;
                Top = SystemParameters.WorkArea.Bottom - 80;
            }
            // The control gets null until the first measurement arrives.
            updateMeasurement(null);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove returns only when the button is released, so the saved position is where
            // the drag ended.
            DragMove();
            NUApp.Prefs.saveFloatingPosition(new Point(Left, Top));
        }

        internal void updateMeasurement(Measurement values)
        {
            _values.updateValues(values);
        }
    }
}
