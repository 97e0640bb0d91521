/*
 * Shows the vertical scrollbars of a WPF panel's scrollable controls only while the pointer is
 * over the panel or the wheel is turning, and gives scrollbars a thin idle look that thickens on
 * hover. Win10Scrollbar switches between a 2-wide bar with no arrows or track buttons and a
 * 10-wide bar that has them. It drops back to thin when its 3 second timer fires and the mouse is
 * no longer over it. ScrollbarList.Set stores a panel, hooks its enter and leave events, and walks
 * its visual tree for ListView, ScrollViewer and ComboBox controls, wrapping each in a
 * ScrollbarControl that forwards its PreviewMouseWheel. Wheel input sets Auto visibility and
 * restarts that control's 5 second timer; the timer firing, or the mouse leaving the panel, hides
 * the scrollbars unless Utils.IsMouseOverScroll reports one in use.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace ToolboxCommon
{
    public class Win10Scrollbar : ScrollBar
    {
        private const int THICK_SCROLLBAR_WIDTH = 10;
        private const int THIN_SCROLLBAR_WIDTH = 2;
        /// <summary>
        /// Mirrors the state last applied by SetScrollParameters; nothing in this class reads it.
        /// </summary>
        public bool IsThickScrollbar;
        /// <summary>
        /// Acts as a one-shot timer, because its tick handler stops it before acting.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer hideScrollTimer;

        public Win10Scrollbar()
        {
            hideScrollTimer = new System.Windows.Threading.DispatcherTimer();
            hideScrollTimer.Tick += Hidescroller_Tick;
            hideScrollTimer.Interval = TimeSpan.FromMilliseconds(3000);
            MouseEnter += Win10Scrollbar_MouseEnter;
            MouseLeave += Win10Scrollbar_MouseLeave;
        }


        /// <summary>
        /// Puts the bar into the thin state with arrows and track buttons collapsed;
        /// OnApplyTemplate calls it, so each bar starts thin once its template is applied.
        /// </summary>
        public void reset()
        {
            SetScrollParameters(2, false);
        }
        private void Hidescroller_Tick(object sender, EventArgs e)
        {
            hideScrollTimer.Stop();
            // If the mouse came back before the tick, the bar stays thick, and the next MouseLeave
            // starts the countdown again.
            if (!IsMouseOver)
            {
                SetScrollParameters(2, false);
            }
        }

        private void Win10Scrollbar_MouseLeave(object sender, MouseEventArgs e)
        {
            // Stop followed by Start restarts the full 3 second interval, so the bar thins 3
            // seconds after the latest leave rather than after an earlier one.
            hideScrollTimer.Stop();
            hideScrollTimer.Start();
        }

        private void Win10Scrollbar_MouseEnter(object sender, MouseEventArgs e)
        {
            // The timer also runs while hovering, but its tick does nothing while IsMouseOver is
            // still true.
            hideScrollTimer.Start();
            SetScrollParameters(THICK_SCROLLBAR_WIDTH, true);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            reset();
        }

        /// <summary>
        /// Opacity is forced back to 1 on every state change, whatever value it held before.
        /// </summary>
        private void SetScrollParameters(int width, bool isThick)
        {
            Width = width;
            HideShowArrows(isThick);
            HideShowRepeatButtons(isThick);
            IsThickScrollbar = isThick;
            Opacity = 1;
        }

        public void HideShowArrows(bool show)
        {
            // Ensures the template's named parts exist before FindName; HideShowRepeatButtons
            // skips this step and depends on SetScrollParameters calling this method first.
            ApplyTemplate();
            // The part names must match the control template; a part that is absent or not a
            // RepeatButton is skipped without error.
            var upArrow = Template.FindName("upArrow", this) as RepeatButton;
            if (upArrow != null)
            {
                upArrow.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }

            var downArrow = Template.FindName("downArrow", this) as RepeatButton;
            if (downArrow != null)
            {
                downArrow.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void HideShowRepeatButtons(bool show)
        {
            // These names must also match the template; a missing track button is simply left
            // unchanged.
            var upTrack = Template.FindName("scrollRepeatUpTrack", this) as RepeatButton;
            var downTrack = Template.FindName("scrollRepeatDwnTrack", this) as RepeatButton;
            if (upTrack != null)
            {
                upTrack.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }
            if (downTrack != null)
            {
                downTrack.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }


    /// <summary> 
    /// A scrollbarcontrol that better fits UI window
    /// </summary>
    public class ScrollbarControl
    {
        /// <summary>
        /// Replaced by intiializeScrollbarTimer with a 5 second timer whose tick hides scrollbars.
        /// </summary>
        public DispatcherTimer scrollHideTimer { get; set; }
        public Control scrollbar { get; set; }
        /// <summary>
        /// Parent of the wrapped control; while it is null, wheel handling and visibility changes
        /// skip this wrapper.
        /// </summary>
        public FrameworkElement ActiveControl { get; set; }
        /// <summary>
        /// Keeps at most one wrapper per control without keeping the control alive, so re-wrapping
        /// can find and detach the previous wrapper.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, ScrollbarControl> wrappers = new ConditionalWeakTable<Control, ScrollbarControl>();

        public ScrollbarControl(Control c)
        {
            scrollHideTimer = new DispatcherTimer();
            ScrollbarControl previous;
            // Wrapping an already wrapped control, as happens when initializeScrollbars runs
            // again, unhooks the older wrapper so one wheel event is not handled twice.
            if (wrappers.TryGetValue(c, out previous))
            {
                c.PreviewMouseWheel -= previous.C_PreviewMouseWheel;
                wrappers.Remove(c);
            }
            wrappers.Add(c, this);
            c.PreviewMouseWheel += C_PreviewMouseWheel;
            scrollbar = c;
            // Only a FrameworkElement parent is kept; any other parent leaves ActiveControl null.
            ActiveControl = scrollbar.Parent as FrameworkElement;
        }

        private void C_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Forwards the original sender and arguments to whoever subscribed, here
            // ScrollbarList.
            PreviewMouseWheel?.Invoke(sender, e);
        }

        /// <summary>
        /// Acts on the passed control, not on the scrollbar property; a ScrollViewer whose vertical
        /// bar is Disabled keeps it Disabled, ListView and ComboBox take the value through the
        /// attached property, and any other type is ignored.
        /// </summary>
        public void setScrollBarVisibility(Control c, ScrollBarVisibility visibility)
        {
            var cc = c as ScrollViewer;
            if (cc != null)
            {
                Utils.ResetScrollbar(cc);
                if (cc.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
                {
                    cc.VerticalScrollBarVisibility = visibility;
                }
            }
            else
            {
                var cc0 = c as ListView;
                if (cc0 != null)
                {
                    Utils.ResetScrollbar(cc0);
                    cc0.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, visibility);
                }
                else
                {
                    var cc1 = c as ComboBox;
                    if (cc1 != null)
                    {
                        Utils.ResetScrollbar(cc1);
                        cc1.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, visibility);
                    }
                }
            }
        }

        public event Action<object, MouseWheelEventArgs> PreviewMouseWheel;
    }

    /// <summary> 
    /// This static class manages the scrollbars in W10 UI window
    /// </summary>
    public static class ScrollbarList
    {
        private static List<ScrollbarControl> Controls { get; set; }
        private static Control CurrentPanel { get; set; }
        /// <summary>
        /// Must run before the panel's mouse events or initializeScrollbars can do anything, since
        /// they read CurrentPanel and Controls; the handlers are added on each call and not removed
        /// here.
        /// </summary>
        public static void Set(Control currentPanel)
        {
            CurrentPanel = currentPanel;
            CurrentPanel.MouseLeave += CurrentPanel_MouseLeave;
            CurrentPanel.MouseEnter += CurrentPanel_MouseEnter;
            initializeScrollbars();
        }

        private static void CurrentPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            SetAutoOrHiddenToScrollbars(ScrollBarVisibility.Auto);
        }

        private static void CurrentPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides only when no scrollbar is in use and the pointer really has left the panel.
            if (!IsAnyScrollBarActive() && !CurrentPanel.IsMouseOver)
            {
                SetAutoOrHiddenToScrollbars(ScrollBarVisibility.Hidden);
            }
        }

        /// <summary>
        /// Initializes scrollbars in entire window of control sent to ScrollbarList.Set(Control currentPanel)
        /// </summary>
        public static void initializeScrollbars()
        {
            //Stops running timers so that they don't hide scrollbar prematurely
            if (Controls != null)
            {
                // Stops the old wrappers' timers so that a pending tick cannot hide the freshly
                // found scrollbars.
                foreach (var x in Controls.Select(x => x.scrollHideTimer))
                {
                    x.Stop();
                }
            }

            Controls = new List<ScrollbarControl>();
            Controls = getScrollbars();
            //Makes event that handles MouseWheel
            foreach (var s in Controls)
            {
                if (s != null)
                {
                    // The lambda captures the loop's wrapper, so the handler knows which control
                    // the wheel event came from.
                    s.PreviewMouseWheel += (sender, e) => S_PreviewMouseWheel(sender, e, s);
                }
            }
            intiializeScrollbarTimer();
        }

        private static void intiializeScrollbarTimer()
        {
            foreach (var x in Controls)
            {
                if (x != null)
                {
                    x.scrollHideTimer = new System.Windows.Threading.DispatcherTimer();
                    x.scrollHideTimer.Tick += Hidescroller_Tick;
                    // Every timer shares one tick handler, so when any single timer fires, all
                    // listed scrollbars are hidden, not just its owner's.
                    x.scrollHideTimer.Interval = TimeSpan.FromMilliseconds(5000);
                }
            }
        }

        public static List<ScrollbarControl> getScrollbars()
        {
            List<ScrollbarControl> results = new List<ScrollbarControl>();
            foreach (var c in findScrollbars(CurrentPanel as DependencyObject))
            {
                if (c != null)
                {
                    results.Add(new ScrollbarControl(c));
                }
            }
            return new List<ScrollbarControl>(results);
        }

        /// <summary>
        /// Depth-first walk that recurses into matches as well, so for example a ListView is
        /// yielded and then any ScrollViewer inside its visual template is yielded and wrapped too.
        /// </summary>
        private static IEnumerable<Control> findScrollbars(DependencyObject depObj)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);//Gets the child

                if (child != null )
                {
                    // Child control is not null.
                    Control c = child as Control;
                    if (c != null)
                    {
                        // Child control is of type Control.
                        if (c is ListView || c is ScrollViewer || c is ComboBox)
                        {
                            // Child is of the desired type.
                            yield return c as Control;
                        }
                    }
                }
                // Recursion runs for every child, including ones that are not Controls, so matches
                // nested inside plain visuals are still found.
                foreach (Control childOfChild in findScrollbars(child))
                    yield return childOfChild;
            }
        }

        private static bool IsAnyScrollBarActive()
        {
            foreach (var x in Controls)
            {
                if (x != null && x.scrollbar != null)
                {
                    if (Utils.IsMouseOverScroll(x.scrollbar))
                        return true;
                }
            }
            return false;
        }

        private static void Hidescroller_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Threading.DispatcherTimer).Stop();
            if (!IsAnyScrollBarActive())
            {
                SetAutoOrHiddenToScrollbars(ScrollBarVisibility.Hidden);
            }
        }

        private static void S_PreviewMouseWheel(object sender, MouseWheelEventArgs e, ScrollbarControl s)
        {
            if (s == null || s.ActiveControl == null)
            {
                return;
            }

            var c = s.scrollbar;
            var cc = c as ScrollViewer;
            if (cc != null)
            {
                // Delta uses integer division: one wheel notch up with Delta 120 lowers the offset
                // by 30, and Delta -120 raises it by 30; only ScrollViewers are scrolled here.
                var offset = cc.VerticalOffset - (e.Delta / 4);
                cc.ScrollToVerticalOffset(offset);
                // As in setScrollBarVisibility, a Disabled vertical bar is never switched on.
                if (cc.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
                {
                    cc.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
            }
            else
            {
                var cc0 = c as ListView;
                if (cc0 != null)
                {
                    cc0.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
                }
                else
                {
                    var cc1 = c as ComboBox;
                    if (cc1 != null)
                    {
                        cc1.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
                    }
                }
            }
            // Restarting the timer means the bar hides 5 seconds after the last wheel movement,
            // not the first.
            s.scrollHideTimer.Stop();
            s.scrollHideTimer.Start();
        }

        private static void SetAutoOrHiddenToScrollbars(ScrollBarVisibility visibility)
        {
            // Controls is null until Set has run, so mouse events that arrive earlier do nothing.
            if (Controls == null)
            {
                return;
            }
            foreach (var x in Controls)
            {
                if (x == null)
                    continue;
                var scroll = x.scrollbar;
                if (scroll == null || x.ActiveControl == null)
                    continue;

                //If current control is mouseover and visibility is not hidden, then SetsScrollUI to that visibility
                //If visibility is set to hidden, SetsScrollUI to hidden
                if ((x.ActiveControl.IsMouseOver && visibility != ScrollBarVisibility.Hidden)
                    || (visibility == ScrollBarVisibility.Hidden))
                {
                    x.setScrollBarVisibility(scroll, visibility);
                }
            }
        }
    }
}
