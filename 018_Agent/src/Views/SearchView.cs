using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Agent.Search;
using Agent.UI;

namespace Agent.Views
{
  /// <summary>
  /// The search results (SearchEngine.searchForTools) as a list of tools; Up/Down select, Return
  /// launches the selected one.
  /// </summary>
  public partial class SearchView : UserControl
  {
    private readonly SearchResultsController _controller;

    public SearchView()
    {
      InitializeComponent();
      _controller = new SearchResultsController(_resultsPanel);
    }

    internal void update(string text)
    {
      foreach (var btn in new List<ToolWideButton>(_controller))
        _controller.remove(btn.Tool);
      _controller.Results = SearchEngine.searchForTools(text);
      _controller.prepareButtons();
      _nothingFound.Visibility = _controller.Results.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
      if (_controller.Results.Count > 0)
        _controller.moveSelection(1);
    }

    internal void onKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Up:
          e.Handled = _controller.moveSelection(-1);
          break;
        case Key.Down:
          e.Handled = _controller.moveSelection(1);
          break;
        case Key.Return:
          _controller.selectionClick();
          e.Handled = true;
          break;
      }
    }

    private class SearchResultsController : LibraryListController
    {
      internal List<ToolInfo> Results = new List<ToolInfo>();

      internal SearchResultsController(StackPanel panel) : base(panel)
      {
      }

      internal override IEnumerable<ToolInfo> getToolsList()
      {
        return Results;
      }
    }
  }
}
