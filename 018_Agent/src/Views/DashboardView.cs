/*
 * Shows two icon panels, one for favourite tools (Dash) and one for recently used tools (Recent),
 * with placeholders for whichever is empty. Static members reach the single DashboardView through
 * Instance. Each ToolsIconsPanel hands button work to a ToolsButtonsController, and every change
 * ends in DashboardView.updatePlaceholders. RecentToolsPanel rebuilds its order from
 * ToolsCenter.Recents and uses a flag to ignore nested updates while that happens. Drags are
 * handled only inside the favourites scroll area, and a drag elsewhere in the view is stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Agent.UI;
using ToolboxCommon;

namespace Agent.Views
{
  public partial class DashboardView : UserControl
  {
    /// <summary>
    /// Set by the most recent constructor call; the static accessors below dereference it, so a
    /// DashboardView must exist before they are used.
    /// </summary>
    internal static DashboardView Instance { get; private set; }

    internal static ToolsIconsPanel Dash { get { return Instance._dash; } }
    internal static ToolsIconsPanel Recent { get { return Instance._recent; } }

    public DashboardView()
    {
      Instance = this;
      InitializeComponent();

      // The Controller setter calls init with the panel's _tools, so this must run after
      // InitializeComponent has created the panels.
      _dash.Controller = new DashController();
      _recent.Controller = new RecentController();
    }

    internal static void prepareToolsButtons()
    {
      Dash.prepareToolsButtons();
      Recent.prepareToolsButtons();
    }

    internal static void updatePlaceholders()
    {
      // When both panels are empty, a single placeholder replaces the panel area (Hidden keeps its
      // layout space). Otherwise each empty panel shows its own placeholder; for example, Dash
      // with 3 buttons and Recent with 0 shows the panels plus only the recent placeholder.
      if (Dash.ButtonsCount == 0 && Recent.ButtonsCount == 0)
      {
        Instance._placeholder.Visibility = Visibility.Visible;
        Instance._toolsPanels.Visibility = Visibility.Hidden;
      }
      else
      {
        Instance._placeholder.Visibility = Visibility.Collapsed;
        Instance._toolsPanels.Visibility = Visibility.Visible;

        Instance._dashPlaceholder.Visibility = Dash.ButtonsCount == 0 ? Visibility.Visible : Visibility.Collapsed;
        Instance._recentPlaceholder.Visibility = Recent.ButtonsCount == 0 ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    internal static void addToolButtons(ToolInfo ti)
    {
      // Favourites take precedence: a tool in both lists gets only a Dash button, and a tool in
      // neither list gets no button.
      if (ToolsCenter.Favs.hasTool(ti))
        Dash.addTool(ti);
      else if (ToolsCenter.Recents.hasTool(ti))
        Recent.addTool(ti);
    }
    /// <summary>
    /// The favourites area decides first. If it returns None but the point is inside this view and
    /// outside the scroll area, StopAction keeps MainView from checking its header buttons.
    /// </summary>
    internal DragAction processDragInfo(DragState dragState, Point screenPt, ToolInfo tool)
    {
      DragAction res = dashProcessDragInfo(dragState, screenPt, tool);
      if (res == DragAction.None && UIHelpers.isScreenPointInElement(this, screenPt) && !UIHelpers.isScreenPointInElement(_dashScroll, screenPt))
        return DragAction.StopAction;
      return res;
    }

    private DragAction dashProcessDragInfo(DragState dragState, Point screenPt, ToolInfo tool)
    {
      // Leaving the scroll area removes any drag placeholder from the favourites panel.
      if (!UIHelpers.isScreenPointInElement(_dashScroll, screenPt))
      {
        _dash.removeDragImpostor();
        return DragAction.None;
      }
      return _dash.performDrag(dragState, screenPt, tool);
    }
    internal static void scrollDashboardToEnd()
    {
      Instance._dashScroll.ScrollToEnd();
    }
  }

  public partial class ToolsIconsPanel : UserControl
  {
    internal ToolsButtonsController _controller;

    public ToolsIconsPanel()
    {
      InitializeComponent();
    }

    internal ToolsButtonsController Controller { get { return _controller; } set { _controller = value; _controller.init(_tools); } }

    internal virtual void prepareToolsButtons()
    {
      _controller.prepareButtons();
      DashboardView.updatePlaceholders();
    }

    internal virtual void updateToolsButtons()
    {
      _controller.updateButtons();
      DashboardView.updatePlaceholders();
    }

    internal bool addTool(ToolInfo info)
    {
      bool created = _controller.add(info);
      DashboardView.updatePlaceholders();
      return created;
    }

    /// <summary>
    /// Records the button's child index before the controller removes it. A ScaleAnimator wrapping
    /// the old content grid is then inserted at that index, so the icon shrinks in place. An index
    /// of -1 means there was no button, and no animation runs.
    /// </summary>
    internal void removeTool(ToolInfo info)
    {
      ImagedButton ib = _controller.getButton(info) as ImagedButton;
      int index = -1;
      if (ib != null)
        index = _tools.Children.IndexOf(ib);
      _controller.remove(info);
      if (index >= 0)
      {
        ScaleAnimator sa = new ScaleAnimator(new ControlImpostor(ib._contentGrid));
        sa.Margin = ib.Margin;
        _tools.Children.Insert(index, sa);
        sa.animate(ScaleAnimator.Direction.Decrease, ImagedButton.ANIMATION_TIME, true);
      }
      DashboardView.updatePlaceholders();
    }

    internal InPanelButton getButton(ToolInfo ti)
    {
      return _controller.getButton(ti);
    }

    public int ItemsCount { get { return _controller.ItemsCount; } }
    public int ButtonsCount { get { return _controller.ButtonsCount; } }
  }

  public class RecentToolsPanel : ToolsIconsPanel
  {
    /// <summary>
    /// True while the panel is being rebuilt; updateToolsButtons returns early while it is set,
    /// including during the delayed reorder.
    /// </summary>
    private bool _panelUpdate = false;

    internal override void prepareToolsButtons()
    {
      _panelUpdate = true;
      base.prepareToolsButtons();
      _panelUpdate = false;
    }

    /// <summary>
    /// After the controller update, removes buttons whose tool has left Recents or has become a
    /// favourite, then reorders. If anything was removed, reorderTools waits for the shrink
    /// animations, and the flag stays set until it runs.
    /// </summary>
    internal override void updateToolsButtons()
    {
      if (_panelUpdate)
        return;

      // Buttons that removed from recent shall removed from panel too

      _controller.updateButtons();

      // Find buttons to remove
      _panelUpdate = true;
      // Buttons are collected first because removeTool changes _tools.Children, which cannot
      // change during the foreach.
      var list = new List<ImagedButton>();
      foreach (var it in _tools.Children)
      {
        var btn = it as ImagedButton;
        if (btn != null)
        {
          if (!ToolsCenter.Recents.hasTool(btn.Tool) || ToolsCenter.Favs.hasTool(btn.Tool))
            list.Add(btn);
        }
      }

      // Remove them
      foreach (var btn in list)
        removeTool(btn.Tool);

      // Some tools are not in panel. Reorder
      if (list.Count == 0)
        reorderTools();
      else
        Utils.performActionAfterTimeout(ImagedButton.ANIMATION_TIME.Milliseconds, reorderTools);
    }

    /// <summary>
    /// Walks Recents in order, moving each existing button or creating an animated new one at
    /// consecutive indices from 0, so the leading children follow Recents order. Only ImagedButtons
    /// count toward the limit, so shrink animators are left alone. For example, with a limit of 5
    /// and 7 buttons, ibs[5] and ibs[6] are removed.
    /// </summary>
    private void reorderTools()
    {
      // Insert Recents in sequenced order
      int index = 0;
      foreach (var it in ToolsCenter.Recents.getTools())
      {
        var btn = getButton(it) as ImagedButton;
        if (btn == null)
        {
          btn = new ImagedButton(it, _controller, false);
          btn.animateShow();
        }
        else
          _tools.Children.Remove(btn);

        _tools.Children.Insert(index++, btn);
      }

      // Remove extra existing items
      var ibs = new List<ImagedButton>();
      foreach (var it in _tools.Children)
      {
        var ib = it as ImagedButton;
        if (ib != null)
          ibs.Add(ib);
      }

      for (int i = ToolsCenter.MAX_RECENT_TOOLS; i < ibs.Count; i++)
        _tools.Children.Remove(ibs[i]);

      // Clears the flag set in updateToolsButtons, which may be after a timeout.
      _panelUpdate = false;
      DashboardView.updatePlaceholders();
    }
  }
}
