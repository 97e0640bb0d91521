/*
 * Base class for controllers that keep one button per tool in a WPF Panel, plus the dashboard and
 * recent-tools controllers and a header radio button. init stores the panel and must come first.
 * prepareButtons then fills the panel from a tool source, while add, insertBefore, remove and
 * onToolUpdated keep it in step with later changes. Buttons are matched to tools by ToolInfo
 * instance. Clicks and context menus go to ToolsUtils, tagged with the controller's view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ToolboxCommon;
using Agent.Views;

namespace Agent.UI
{
    internal abstract class ToolsButtonsController
    {
        protected Panel _panel;
        /// <summary>
        /// False while prepareButtons is loading the initial set. The dashboard and recent
        /// controllers animate a new button only when it is true.
        /// </summary>
        protected Boolean _initialized;

        internal abstract Boolean add(ToolInfo ti);

        internal abstract void insertBefore(ToolInfo ti, ToolInfo before);

        internal abstract void onToolUpdated(InPanelButton btn, ToolsProperties props = ToolsProperties.ALL);

        internal abstract void prepareButtons();

        internal abstract ContextMenu showContextMenu(ToolInfo ti);

        internal abstract void buttonClick(ToolInfo ti);

        internal virtual void init(Panel panel)
        {
            _panel = panel;
        }

        /// <summary>
        /// ButtonsCount counts what is in the panel; ItemsCount counts the underlying collection.
        /// The base versions both count all panel children.
        /// </summary>
        internal virtual int ButtonsCount
        {
            get
            {
                return _panel.Children.Count;
            }
        }        

        internal virtual int ItemsCount
        {
            get
            {
                return _panel.Children.Count;
            }
        }        

        /// <summary>
        /// Returns null when no button holds this exact ToolInfo instance.
        /// </summary>
        internal InPanelButton getButton(ToolInfo ti)
        {
            return _panel.Children.FirstOrDefault<InPanelButton>(x => x.ContentItem == ti);
        }

        internal virtual void updateButtons()
        {
        }

        internal virtual Boolean moveSelection(int diff)
        {
            return false;
        }

        internal virtual void selectionClick()
        {
        }

        /// <summary>
        /// The button is detached before removal so it stops depending on its tool. It is returned,
        /// or null if the tool had none.
        /// </summary>
        internal InPanelButton remove(ToolInfo ti)
        {
            InPanelButton btn = getButton(ti);
            if (btn != null)
            {
                btn.detach();
                _panel.Children.Remove(btn);
            }

            return btn;
        }

        internal void clear()
        {
            _panel.Children.Clear();
        }
    }

    class DashController : ToolsButtonsController
    {
        internal override bool add(ToolInfo ti)
        {
            // Adding a tool already on the dashboard does nothing and returns false. New buttons
            // go at the end.
            ImagedButton btn = getButton(ti) as ImagedButton;
            if (btn != null)
                return false;
            btn = new ImagedButton(ti, this, false);
            _panel.Children.Add(btn);
            if (_initialized)
                btn.animateShow();
            return true;
        }

        internal override void insertBefore(ToolInfo ti, ToolInfo before)
        {
            InPanelButton btn = getButton(ti);
            if (btn != null)
                _panel.Children.Remove(btn);
            // The moved button is removed first, so the index of before is taken without it.
            // Example: [A, B, C] with insertBefore(C, A) removes C, finds A at 0 and gives [C, A,
            // B]. A null or unknown before appends.
            int index = before != null ? _panel.Children.IndexOf<ImagedButton>(x => x.Tool == before) : _panel.Children.Count;
            if (index < 0)
                index = _panel.Children.Count;
            btn = new ImagedButton(ti, this, false);
            _panel.Children.Insert(index, btn);
        }

        internal override void prepareButtons()
        {
            _initialized = false;
            // Favourites are added in stored order. The flag suppresses the show animation for
            // this initial load.
            foreach (ToolInfo ti in ToolsCenter.Favs.getTools())
                add(ti);
            _initialized = true;
        }

        internal override void onToolUpdated(InPanelButton btn, ToolsProperties props)
        {
        }

        internal override ContextMenu showContextMenu(ToolInfo ti)
        {
            return ToolsUtils.createContextMenu(ti, ToolViews.Dashboard);
        }

        internal override void buttonClick(ToolInfo ti)
        {
            ToolsUtils.launchTool(ti, LaunchType.ByButtonClick, ToolViews.Dashboard);
        }

        internal override int ButtonsCount
        {
            get
            {
                return _panel.Children.Count<ImagedButton>();
            }
        }

        internal override int ItemsCount
        {
            get
            {
                return ToolsCenter.Favs.Count;
            }
        }
    }

    class RecentController : ToolsButtonsController
    {
        internal override bool add(ToolInfo ti)
        {
            // An existing button for the tool is removed and a new one is put first, so the most
            // recent tool always leads. Add always returns true.
            ImagedButton btn = _panel.Children.FirstOrDefault<ImagedButton>(x => x.Tool == ti);
            if (btn != null)
                _panel.Children.Remove(btn);
            btn = new ImagedButton(ti, this, false);
            _panel.Children.Insert(0, btn);
            if (_initialized)
                btn.animateShow();
            return true;
        }

        internal override void onToolUpdated(InPanelButton btn, ToolsProperties props)
        {
        }

        internal override void insertBefore(ToolInfo ti, ToolInfo before)
        {
        }

        internal override void prepareButtons()
        {
            _initialized = false;
            // Buttons are appended here rather than passed through add, which inserts at index 0
            // and would reverse the stored order.
            foreach (ToolInfo ti in ToolsCenter.Recents.getTools())
            {
                ImagedButton btn = new ImagedButton(ti, this, false);
                _panel.Children.Add(btn);
            }
            _initialized = true;
        }

        internal override ContextMenu showContextMenu(ToolInfo ti)
        {
            return ToolsUtils.createContextMenu(ti, ToolViews.Recent);
        }

        internal override void buttonClick(ToolInfo ti)
        {
            ToolsUtils.launchTool(ti, LaunchType.ByButtonClick, ToolViews.Recent);
        }

        internal override int ButtonsCount
        {
            get
            {
                return _panel.Children.Count<ImagedButton>();
            }
        }

        internal override int ItemsCount
        {
            get
            {
                return ToolsCenter.Recents.Count;
            }
        }
    }

    #region Header button
    public class MainViewHeader : RadioButton
    {
        /// <summary>
        /// The underline is shown by default, since the metadata default is true.
        /// </summary>
        public static DependencyProperty ShowUnderlineProp = DependencyProperty.Register("ShowUnderline", typeof(bool), typeof(MainViewHeader), new PropertyMetadata(true));
        public Boolean ShowUnderline
        {
            get { return (Boolean)GetValue(ShowUnderlineProp); }
            set { SetValue(ShowUnderlineProp, value); }
        }
    }
    #endregion
}
