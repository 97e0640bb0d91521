/*
 * Controllers for the library view, in two layouts: a list of ToolWideButton in a StackPanel and a
 * grid of ImagedButton in a WrapPanel. prepareButtons builds one button per tool from
 * getToolsList, skipping tools that already have a button. A rename re-sorts the list by name.
 * filterByTag shows only tagged tools. Clicks and context menus are passed to ToolsUtils with the
 * Library view. The list controller also tracks a keyboard selection, moved with moveSelection and
 * launched with selectionClick. init must be called with the panel before any other member, since
 * every member reads _panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using Agent.Views;

namespace Agent.UI
{
    internal abstract class LibraryButtonsController : ToolsButtonsController
    {
        /// <summary>
        /// Each subclass builds its own button type for one tool. The button is not yet guaranteed
        /// to be in the panel when this returns.
        /// </summary>
        protected abstract InPanelButton createButton (ToolInfo ti);

        internal virtual IEnumerable<ToolInfo> getToolsList()
        {
            return ToolsCenter.Tools;
        }

        internal override void prepareButtons()
        {
            // The flag is false only while the initial list is being added, and true for any later
            // add.
            _initialized = false;
            foreach (ToolInfo ti in getToolsList())
                add(ti);
            _initialized = true;
        }

        internal override bool add(ToolInfo ti)
        {
            // A tool whose ToolInfo instance already backs a button is skipped and reported as not
            // added, so calling prepareButtons twice creates no duplicates.
            if (_panel.Children.FirstOrDefault<InPanelButton>(x => x.ContentItem == ti) != null)
                return false;
            InPanelButton btn = createButton(ti);
            // The button may already be in the panel. The ToolWideButton constructor calls
            // updateToolInfo, which calls onToolUpdated, and with the ToolName flag that inserts
            // it at its sorted index. This check keeps it from being added a second time.
            if (_panel.Children.IndexOf(btn) < 0)
                _panel.Children.Add(btn);
            return true;
        }

        internal override void insertBefore(ToolInfo ti, ToolInfo before)
        {
        }

        /// <summary>
        /// Linear scan for the first button whose item name sorts after the tool's name, falling
        /// back to the count, which means append. Example: names [Alpha, Delta] and tool Beta:
        /// Alpha compares lower and Delta higher, so the result is 1. Order is kept only if the
        /// existing buttons are already in name order.
        /// </summary>
        internal int findIndexToInsert(ToolInfo ti)
        {
            for (int i = 0; i < _panel.Children.Count; i++)
            {
                InPanelButton btn = _panel.Children[i] as InPanelButton;
                if (btn != null)
                {
                    if (btn.ContentItem.Name.CompareTo(ti.toolName) > 0)
                        return i;
                }
            }
            return _panel.Children.Count;
        }

        internal override void buttonClick(ToolInfo ti)
        {
            ToolsUtils.launchTool(ti, LaunchType.ByButtonClick, ToolViews.Library);
        }

        internal override void onToolUpdated(InPanelButton btn, ToolsProperties props)
        {
            if ((props & ToolsProperties.ToolName) == ToolsProperties.ToolName)
            {
                // Removing first makes the search run over the other buttons, so the returned
                // index is valid for Insert on the shortened collection.
                _panel.Children.Remove(btn);
                int index = findIndexToInsert(btn.ContentItem as ToolInfo);
                _panel.Children.Insert(index, btn);
            }
        }

        internal override ContextMenu showContextMenu(ToolInfo ti)
        {
            return ToolsUtils.createContextMenu(ti, ToolViews.Library);
        }

        internal override void updateButtons()
        {
            foreach (Object child in _panel.Children)
            {
                InPanelButton btn = child as InPanelButton;
                if (btn != null)
                    btn.updateControlsState();
            }
        }

        /// <summary>
        /// Collapsed rather than hidden, so filtered-out buttons take no space. Buttons whose item
        /// is not a ToolInfo keep their current visibility.
        /// </summary>
        internal void filterByTag(ToolTag tag)
        {
            foreach (Object child in _panel.Children)
            {
                InPanelButton btn = child as InPanelButton;
                if (btn != null)
                {
                    ToolInfo ti = btn.ContentItem as ToolInfo;
                    if (ti != null)
                        btn.Visibility = ti.hasTag(tag) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        internal override int ItemsCount
        {
            get
            {
                return ToolsCenter.Tools.Count();
            }
        }
    }

    internal class LibraryListController : LibraryButtonsController, IEnumerable<ToolWideButton>
    {
        internal LibraryListController()
            : base()
        {
        }

        internal LibraryListController(StackPanel toolsPanel)
        {
            init(toolsPanel);
        }

        protected override InPanelButton createButton(ToolInfo ti)
        {
            return new ToolWideButton(ti, this);
        }

        /// <summary>
        /// Moves the highlighted button by diff steps, clamped to the first and last button.
        /// Returns false only when there are no buttons.
        /// </summary>
        internal override Boolean moveSelection(int diff)
        {
            int selected = -1;
            int count = 0;
            for (int i = 0, l = _panel.Children.Count; i < l; i++)
            {
                ToolWideButton btn = _panel.Children[i] as ToolWideButton;
                if (btn != null)
                {
                    count++;
                    if (btn.IsSelected)
                        selected = i;
                }
            }
            if (count == 0)
                return false;
            if (selected >= 0)
                ((ToolWideButton)_panel.Children[selected]).IsSelected = false;

            // With nothing selected, selected is -1, so diff 1 gives 0, the first button. With
            // three buttons and the last selected, diff 1 gives 3, which is clamped to 2.
            int idx = selected + diff;
            if (idx < 0)
                idx = 0;
            if (idx >= count)
                idx = count - 1;

            int index = 0;
            // This pass counts only ToolWideButton children, so idx is treated as an ordinal among
            // buttons.
            for (int i = 0, l = _panel.Children.Count; i < l; i++)
            {
                ToolWideButton btn = _panel.Children[i] as ToolWideButton;
                if (btn != null)
                {
                    if (index == idx)
                    {
                        btn.IsSelected = true;
                        btn.BringIntoView();
                        break;
                    }
                    index++;
                }
            }

            return true;
        }

        /// <summary>
        /// Launches the first selected button's tool, clearing its selection first.
        /// </summary>
        internal override void selectionClick()
        {
            for (int i = 0, l = _panel.Children.Count; i < l; i++)
            {
                ToolWideButton btn = _panel.Children[i] as ToolWideButton;
                if (btn != null && btn.IsSelected)
                {
                    btn.IsSelected = false;
                    buttonClick(btn.Tool);
                    break;
                }
            }
        }

        /// <summary>
        /// Yields only ToolWideButton children, in panel order.
        /// </summary>
        public IEnumerator<ToolWideButton> GetEnumerator()
        {
            foreach (Object child in _panel.Children)
            {
                ToolWideButton btn = child as ToolWideButton;
                if (btn != null)
                    yield return btn;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override int ButtonsCount
        {
            get
            {
                return _panel.Children.Count<ToolWideButton>();
            }
        }
    }

    class LibraryGridController : LibraryButtonsController
    {
        public LibraryGridController(WrapPanel toolsGrid)
        {
            init(toolsGrid);
        }

        protected override InPanelButton createButton(ToolInfo ti)
        {
            ImagedButton btn = new ImagedButton(ti, this, true);
            btn.IsInDashClick += isInDashClicked;
            btn.AlwaysHideCircle = true;
            return btn;
        }

        /// <summary>
        /// Guards against a nested call arriving while the dashboard change and the IsChecked
        /// update below are still running.
        /// </summary>
        Boolean _isInDashHandle;
        void isInDashClicked(ImagedButton btn)
        {
            if (_isInDashHandle)
                return;
            _isInDashHandle = true;
            var ti = btn.Tool;
            // Toggles dashboard membership. The checkbox is set here directly so it matches at
            // once, before updateControlsState refreshes the rest.
            if (ToolsCenter.Favs.hasTool(ti))
            {
                ToolsUtils.removeFromDashboard(ti);
                btn.IsInDashButton.IsChecked = false;
            }
            else
            {
                ToolsUtils.addToDashboard(ti);
                btn.IsInDashButton.IsChecked = true;
                // The fly-to-dashboard animation and scroll to the end are used only when adding,
                // since the new button is appended last.
                MainView.Instance.animateIcon(btn.ImageControl, ToolViews.Dashboard, true);
                DashboardView.scrollDashboardToEnd();
            }
            _isInDashHandle = false;
            btn.updateControlsState();
        }

        internal override int ButtonsCount
        {
            get
            {
                return _panel.Children.Count<ImagedButton>();
            }
        }
    }
}
