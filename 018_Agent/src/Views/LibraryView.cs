using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Agent.UI;
using ToolboxCommon;

namespace Agent.Views
{
  /// <summary>
  /// All tools, as a list (ToolWideButton) or a grid (ImagedButton), filtered by the tag buttons.
  /// </summary>
  public partial class LibraryView : UserControl
  {
    internal static LibraryView Instance { get; private set; }
    internal static ToolTag CurrentTag { get; private set; } = ToolTag.All;
    internal static LibraryListController ListController { get; private set; }
    internal static LibraryGridController GridController { get; private set; }

    private TagButton _newTagButton;

    public LibraryView()
    {
      Instance = this;
      InitializeComponent();
      ListController = new LibraryListController(_listPanel);
      GridController = new LibraryGridController(_gridPanel);
      ActiveViewType = App.Prefs.LibraryViewType;
    }

    internal LibraryViewTypes ActiveViewType
    {
      get { return _gridPanel.Visibility == Visibility.Visible ? LibraryViewTypes.Grid : LibraryViewTypes.List; }
      set
      {
        _gridPanel.Visibility = value == LibraryViewTypes.Grid ? Visibility.Visible : Visibility.Collapsed;
        _listPanel.Visibility = value == LibraryViewTypes.List ? Visibility.Visible : Visibility.Collapsed;
        App.Prefs.LibraryViewType = value;
      }
    }

    private LibraryButtonsController ActiveController =>
      ActiveViewType == LibraryViewTypes.Grid ? (LibraryButtonsController)GridController : ListController;

    internal void showLibraryListView()
    {
      ActiveViewType = LibraryViewTypes.List;
    }

    internal void showLibraryGridView()
    {
      ActiveViewType = LibraryViewTypes.Grid;
    }

    /// <summary>
    /// Builds the buttons of every tool and one tag button per tag that some tool has, after
    /// "All" and "New".
    /// </summary>
    internal static void prepareToolsButtons()
    {
      ListController.clear();
      GridController.clear();
      ListController.prepareButtons();
      GridController.prepareButtons();

      var panel = Instance._tagsPanel;
      panel.Children.Clear();
      foreach (var tag in ToolsTags.getTagsNames())
      {
        if (tag.Key != ToolTag.All && tag.Key != ToolTag.New && !ToolsCenter.Tools.Any(x => x.hasTag(tag.Key)))
          continue;
        var btn = new TagButton(tag.Value, tag.Key);
        if (tag.Key == ToolTag.New)
          Instance._newTagButton = btn;
        panel.Children.Add(btn);
      }
      CurrentTag = ToolTag.All;
      if (panel.Children.Count > 0)
        ((TagButton)panel.Children[0]).IsChecked = true;
    }

    internal static void updateNewTag(bool showNew)
    {
      if (Instance?._newTagButton == null)
        return;
      Instance._newTagButton.Visibility = showNew ? Visibility.Visible : Visibility.Collapsed;
      if (!showNew && CurrentTag == ToolTag.New)
        resetTagsFilter();
    }

    internal static void filterByTag(ToolTag tag)
    {
      CurrentTag = tag;
      ListController.filterByTag(tag);
      GridController.filterByTag(tag);
    }

    internal static void resetTagsFilter()
    {
      if (Instance._tagsPanel.Children.Count > 0)
        ((TagButton)Instance._tagsPanel.Children[0]).IsChecked = true;
      filterByTag(ToolTag.All);
    }

    internal static void addToolButton(ToolInfo ti)
    {
      foreach (LibraryButtonsController c in new LibraryButtonsController[] { ListController, GridController })
      {
        if (c.getButton(ti) != null)
          continue;
        int index = c.findIndexToInsert(ti);
        c.add(ti);
        var btn = c.getButton(ti);
        var panel = (Panel)btn.Parent;
        panel.Children.Remove(btn);
        panel.Children.Insert(System.Math.Min(index, panel.Children.Count), btn);
      }
      filterByTag(CurrentTag);
    }

    internal static void removeToolButton(ToolInfo ti)
    {
      ListController.remove(ti);
      GridController.remove(ti);
    }

    internal static InPanelButton getButton(IInfoItem item)
    {
      var ti = item as ToolInfo;
      return ti == null ? null : Instance.ActiveController.getButton(ti);
    }

    /// <summary>
    /// Scrolls the library so the button shows with margin above and below it.
    /// </summary>
    internal static void scrollToButton(FrameworkElement button, double margin)
    {
      var scroll = Instance._scroll;
      if (button == null || !button.IsDescendantOf(scroll))
        return;
      double top = button.TransformToAncestor(scroll).Transform(new Point(0, 0)).Y;
      if (top - margin < 0)
        scroll.ScrollToVerticalOffset(scroll.VerticalOffset + top - margin);
      else if (top + button.ActualHeight + margin > scroll.ViewportHeight)
        scroll.ScrollToVerticalOffset(scroll.VerticalOffset + top + button.ActualHeight + margin - scroll.ViewportHeight);
    }

    internal void updateToolsButtons()
    {
      ListController.updateButtons();
      GridController.updateButtons();
    }

    /// <summary>
    /// The library takes no drops itself: over it the drag stops, elsewhere the caller decides.
    /// </summary>
    internal DragAction processDragInfo(DragState dragState, Point screenPt, ToolInfo tool)
    {
      if (UIHelpers.isScreenPointInElement(_scroll, screenPt))
        return DragAction.StopAction;
      return DragAction.None;
    }

    internal void onKeyDown(KeyEventArgs e)
    {
      if (ActiveViewType != LibraryViewTypes.List)
        return;
      switch (e.Key)
      {
        case Key.Up:
          e.Handled = ListController.moveSelection(-1);
          break;
        case Key.Down:
          e.Handled = ListController.moveSelection(1);
          break;
        case Key.Return:
          ListController.selectionClick();
          e.Handled = true;
          break;
      }
    }

    private void viewTypeButtonClick(object sender, RoutedEventArgs e)
    {
      _viewTypePopup.IsOpen = true;
    }
  }
}
