using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Agent.UI;

namespace Agent.Views
{
  /// <summary>
  /// The favourites: a dragged tool shows a gap where it would land; dropping puts it there
  /// (adding it to the favourites when it is not one yet).
  /// </summary>
  public class DashToolsPanel : ToolsIconsPanel
  {
    private Border _dragImpostor;

    internal void removeDragImpostor()
    {
      if (_dragImpostor != null)
      {
        _tools.Children.Remove(_dragImpostor);
        _dragImpostor = null;
      }
    }

    internal DragAction performDrag(DragState dragState, Point screenPt, ToolInfo tool)
    {
      bool isFav = ToolsCenter.Favs.hasTool(tool);
      ToolInfo before = buttonAt(screenPt, tool);
      switch (dragState)
      {
        case DragState.Starting:
        case DragState.Dragging:
          showDragImpostor(before);
          return isFav ? DragAction.Normal : DragAction.WillAdd;
        case DragState.Finish:
          removeDragImpostor();
          if (!isFav)
            ToolsUtils.addToDashboard(tool);
          ToolsCenter.Favs.insertBefore(tool, before);
          _controller.insertBefore(tool, before);
          DashboardView.updatePlaceholders();
          return DragAction.Normal;
        default:
          removeDragImpostor();
          return DragAction.Normal;
      }
    }

    /// <summary>
    /// The favourite under the point, which the dragged tool would go before; null at the end.
    /// </summary>
    private ToolInfo buttonAt(Point screenPt, ToolInfo dragged)
    {
      foreach (var btn in _tools.Children.OfType<ImagedButton>())
      {
        if (btn.Tool != dragged && UIHelpers.isScreenPointInElement(btn, screenPt))
          return btn.Tool;
      }
      return null;
    }

    private void showDragImpostor(ToolInfo before)
    {
      var sample = _tools.Children.OfType<ImagedButton>().FirstOrDefault();
      if (_dragImpostor == null)
      {
        _dragImpostor = new Border { Width = sample?.ActualWidth ?? 64, Height = sample?.ActualHeight ?? 64, Margin = sample?.Margin ?? new Thickness(0) };
      }
      else
        _tools.Children.Remove(_dragImpostor);
      int index = before == null ? _tools.Children.Count : _tools.Children.IndexOf(getButton(before));
      _tools.Children.Insert(index < 0 ? _tools.Children.Count : index, _dragImpostor);
    }
  }
}
