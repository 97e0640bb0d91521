/*
 * Hosts the dashboard and library views in one grid and switches between them, either with a fade
 * animator or immediately. While search text is non-empty, a search view replaces both. Static
 * fields hold the single dashboard, library and search view, the current view, and two flags:
 * _inSwitching makes header check events raised by code skip switching, and _preferDashOnShow
 * makes the next show return to the dashboard. Drags go to the current view first and then to the
 * header buttons. Typed text opens search, and navigation keys go to search results or the
 * library.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

using Agent.Overlays;
using Agent.UI;
using ToolboxCommon;
using ToolboxCommon.License;
using LicenseManager = ToolboxCommon.License.LicenseManager;

namespace Agent.Views
{
  /// <summary>
  /// Interaction logic for MainView.xaml
  /// </summary>
  public partial class MainView : UserControl
  {
    /// <summary>
    /// Tool IDs added to favourites on first launch; IDs not found in ToolsCenter.Tools are
    /// skipped.
    /// </summary>
    public static readonly string[] DEFAULT_TOOLS_SET = new string[]{ "WindowOnTop", "DownloadVideo", "CaptureArea", "BreakTime", "RecordScreen", "TransformText" };

    internal static MainView Instance { get; private set; }

    private const int ANIM_TIME_MS = 200;
    private const int ANIM_FLY_TIME_MS = 800;
    private const int ANIM_BLINK_MS = 300;
    /// <summary>
    /// Created when the type is initialised, before any MainView exists; the DashboardView
    /// constructor sets DashboardView.Instance to this object.
    /// </summary>
    private static LibraryView _library = new LibraryView();
    private static DashboardView _dashboard = new DashboardView();
    private static ViewsAnimator _animator;
    private static SearchView _searchView = null;
    private static ToolViews _view = ToolViews.Dashboard;
    private static bool _inSwitching = false;
    /// <summary>
    /// Set after a tool launch or after closing visible search results; cleared by every view
    /// switch that actually changes the view.
    /// </summary>
    private static bool _preferDashOnShow = false;

    public MainView()
    {
      Instance = this;
      InitializeComponent();
      
      _animator = new FadeInOutAnimator(_viewsGrid, ANIM_TIME_MS);
      // Only the dashboard starts in the grid; the library joins it on a switch.
      _viewsGrid.Children.Add(_dashboard);

      _optionButton.ContextMenu = MainWindow.CtxMenu;
    }

    internal static void prepareToolsButtons()
    {
      // Default favourites are added only if the tutorial has not been shown and the favourites
      // list is empty.
      if (App.Prefs.TutorialShown < 1 && ToolsCenter.Favs.getTools().Count() == 0)
      {
        // Add default tools in Dashboard on first launch
        foreach (string id in DEFAULT_TOOLS_SET)
        {
          ToolInfo ti = ToolsCenter.Tools.FirstOrDefault(x => x.toolID == id);
          if (ti != null)
            ToolsCenter.Favs.add(ti);
        }
      }

      DashboardView.prepareToolsButtons();
      LibraryView.prepareToolsButtons();
      updateNewLabel();
    }

    internal static ToolViews CurrentView
    {
      get { return _view; }
    }

    internal static void updateNewLabel()
    {
      bool showNew = ToolsCenter.Tools.FirstOrDefault(x => x.showNewLabel) != null;
      Instance._newLabel.Visibility = showNew ? Visibility.Visible : Visibility.Collapsed;
      LibraryView.updateNewTag(showNew);
    }

    internal static void showShortcutsPanel(ToolInfo toolInfo)
    {
      Instance.addshortcut.ToolShortcut = toolInfo;
      Overlay.showBanner(OverlayPanels.AddShortcutView, toolInfo);
    }

    /// <summary>
    /// A null oldInfo means a tool was added, a null newInfo means it was removed from both
    /// dashboard panels and the library, and both non-null means the tool is updated in place. An
    /// added tool must already be in ToolsCenter.Tools under the same toolID.
    /// </summary>
    internal static void updateToolInfo(ToolInfo oldInfo, ToolInfoWrap newInfo)
    {
      if (oldInfo == null)
      {
        // New tool added
        ToolInfo info = ToolsCenter.Tools.FirstOrDefault(x => x.toolID == newInfo.toolID);
        info.loadImageFromData();
        DashboardView.addToolButtons(info);
        LibraryView.addToolButton(info);
      }
      else if (newInfo == null)
      {
        // Tool removed
        DashboardView.Dash.removeTool(oldInfo);
        DashboardView.Recent.removeTool(oldInfo);
        LibraryView.removeToolButton(oldInfo);
      }
      else
      {
        // Tool info updated
        oldInfo.updateInfo(newInfo);
      }

      updateNewLabel();
    }

    /// <summary>
    /// Skipped while _inSwitching is set, so IsChecked changes made by code do not start a second
    /// switch. An active or focused search is closed before switching.
    /// </summary>
    private void headerBtnCheck(object sender, RoutedEventArgs e)
    {
      if (_inSwitching)
        return;

      _inSwitching = true;
      if (_searchBar != null && (_searchBar.IsSearchbarActive || _searchBar.IsSearchBarFocused))
        closeSearch();

      if (sender == _dashboardBtn)
        switchView(ToolViews.Dashboard);
      else
        switchView(ToolViews.Library);

      _inSwitching = false;
    }

    internal static void onToolLaunched(ToolInfo toolInfo)
    {
      updateNewLabel();
      _preferDashOnShow = true;
    }

    internal void switchView(ToolViews view)
    {
      switchViewInternal(view, false, null);
    }

    /// <summary>
    /// Checks the header button under _inSwitching, so headerBtnCheck ignores the event this
    /// raises.
    /// </summary>
    internal void switchView(ToolViews view, ViewsAnimator.SwitchHandler switchedHandler)
    {
      _inSwitching = true;
      switch (view)
      {
        case ToolViews.Dashboard:
          _dashboardBtn.IsChecked = true;
          break;
        case ToolViews.Library:
          _libraryBtn.IsChecked = true;
          break;
      }
      _inSwitching = false;
      switchViewInternal(view, false, switchedHandler);
    }

    internal void switchViewForce(ToolViews view)
    {
      switchViewInternal(view, true, null);
    }

    /// <summary>
    /// Does nothing when the view is already current. Forced mode swaps the grid children directly
    /// and resets margin to 0 and opacity to 1 instead of animating.
    /// </summary>
    private void switchViewInternal(ToolViews view, bool forced, ViewsAnimator.SwitchHandler switchedHandler)
    {
      if (view == _view)
        return;


      _preferDashOnShow = false;
      IsSearchPanelVisible = false;
      // _view is updated before the trial check. On expiry it becomes Dashboard, and
      // showTrialExpiryViewInAgent then forces Library, which passes the equality check because
      // the two differ.
      _view = view;
      switch (_view)
      {
        case ToolViews.Dashboard:
          if (LicenseManager.License.IsTrialExpired())
          {
            showTrialExpiryViewInAgent();
            return;
          }
          if (forced)
          {
            _viewsGrid.Children.Remove(_library);
            if (_dashboard.Parent == null)
              _viewsGrid.Children.Add(_dashboard);
            _dashboard.Margin = new Thickness(0);
            _dashboard.Opacity = 1;
          }
          else
            _animator.perform(_library, _dashboard, AnimationDirection.ToRight, null, switchedHandler);
          break;
        case ToolViews.Library:
          if (forced)
          {
            _viewsGrid.Children.Remove(_dashboard);
            if (_library.Parent == null)
              _viewsGrid.Children.Add(_library);
            _library.Margin = new Thickness(0);
            _library.Opacity = 1;
          }
          else
            _animator.perform(_dashboard, _library, AnimationDirection.ToLeft, null, switchedHandler);
          break;
      }
    }

    internal void showTrialExpiryViewInAgent()
    {
      Instance.switchViewForce(ToolViews.Library);
      Instance._libraryBtn.IsChecked = true;
      LibraryView.Instance.showLibraryGridView();
      ViewsManager.switchPanel(ToolboxCommon.LicensePanels.TrialExpiry, true);
    }

    /// <summary>
    /// An open search stops every drag. Otherwise the current view decides first. If it returns
    /// None, dropping on the dashboard header adds the tool to favourites and dropping on the
    /// library header removes it; a tool already in the matching state gives StopAction.
    /// </summary>
    internal DragAction processDragInfo(DragState dragState, Point screenPt, ToolInfo tool)
    {
      DragAction action = DragAction.None;
      if (IsSearchPanelVisible)
        return DragAction.StopAction; // No more drags in searching panel

      switch (CurrentView)
      {
        case ToolViews.Dashboard:
          action = DashboardView.Instance.processDragInfo(dragState, screenPt, tool);
          break;
        case ToolViews.Library:
          action = LibraryView.Instance.processDragInfo(dragState, screenPt, tool);
          break;
      }

      if (action == DragAction.None)
      {
        if (IsSearchPanelVisible)
          return DragAction.StopAction;

        // Check in buttons
        bool isFav = ToolsCenter.Favs.hasTool(tool);
        if (UIHelpers.isScreenPointInElement(_dashboardBtn, screenPt))
          action = isFav ? DragAction.StopAction : DragAction.AddToFavs;
        else if (UIHelpers.isScreenPointInElement(_libraryBtn, screenPt))
          action = isFav ? DragAction.Remove : DragAction.StopAction;
      }
      return action;
    }

    /// <summary>
    /// Closing visible results also makes the next show prefer the dashboard.
    /// </summary>
    internal static void closeSearch(bool onHidePanel = false)
    {
      if (IsSearchPanelVisible)
      {
        IsSearchPanelVisible = false; 
        _preferDashOnShow = true;
      }
      Instance._searchBar.closeSearchBar(onHidePanel);
    }

    /// <summary>
    /// Visibility comes from whether _searchView exists. Setting it true removes both views and
    /// unchecks both headers. Setting it false restores the view named by _view and re-checks its
    /// header, except during a switch, where the switching code sets the headers itself.
    /// </summary>
    internal static bool IsSearchPanelVisible
    {
      get { return _searchView != null; }
      set 
      {
        if (value)
        {
          if (_searchView == null)
          {
            Instance._viewsGrid.Children.Remove(_dashboard);
            Instance._viewsGrid.Children.Remove(_library);
            _searchView = new SearchView();
            Instance._viewsGrid.Children.Add(_searchView);
            Instance._dashboardBtn.IsChecked = Instance._libraryBtn.IsChecked = false;
          }
        }
        else
        {
          if (_searchView != null)
          {
            Instance._viewsGrid.Children.Remove(_searchView);
            _searchView = null;
            switch (_view)
            {
              case ToolViews.Dashboard:
                Instance._viewsGrid.Children.Add(_dashboard);
                if (!_inSwitching)
                  Instance._dashboardBtn.IsChecked = true;
                break;
              case ToolViews.Library:
                Instance._viewsGrid.Children.Add(_library);
                if (!_inSwitching)
                  Instance._libraryBtn.IsChecked = true;
                break;
            }
          }
        }
      }
    }

    internal void onTextInput(TextCompositionEventArgs e)
    {
      // Escape deactivates an active search bar. While the add-shortcut banner is up, any text
      // only deactivates the bar and is not typed into it.
      if ((e.Text == "\x1b" && _searchBar.IsSearchbarActive) ||                     // Escape - close searchbar
          (Overlay.CurrentBanner != null && 
           Overlay.CurrentBanner.OverlayType == OverlayPanels.AddShortcutView))     // On add shortcut
      {
        _searchBar.IsSearchbarActive = false;
        return;
      }

      showSearchBar();
      // When the box is not yet focused, the typed text seeds it and focus moves there, so later
      // keystrokes go straight to the box.
      if (!_searchBar.IsSearchBarFocused)
      {
        _searchBar.Text = e.Text;
        e.Handled = true;
        _searchBar.IsSearchBarFocused = true;
      }
    }

    internal static void showSearchBar()
    {
      if (!Instance._searchBar.IsSearchbarActive)
        Instance._searchBar.showSearchBar();
    }

    /// <summary>
    /// Empty trimmed text hides the results and brings banners back. Setting IsSearchPanelVisible
    /// first creates _searchView, so the update call below has a view to work on.
    /// </summary>
    private void onSearchBarTextChanged(string trimedText)
    {
      // Handle empty text
      if (trimedText == "")
      {
        IsSearchPanelVisible = false;
        GeneralPanel.Instance.showAppropriateBanner();
        return;
      }

      GeneralPanel.Instance.destroyAllBanners();
      IsSearchPanelVisible = true;
      _searchBar.IsSearchBarFocused = true;
      _searchView.update(trimedText);
    }
    /// <summary>
    /// Escape is consumed only when search is active or focused. Return, Up and Down go to the
    /// search results, or to the library when it is current; the dashboard ignores them.
    /// </summary>
    internal void onKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Escape:
          if (_searchBar.IsSearchbarActive || _searchBar.IsSearchBarFocused)
          {
            _searchBar.closeSearchBar();
            e.Handled = true;
          }
          break;
        case Key.Return:
        case Key.Up:
        case Key.Down:
          if (IsSearchPanelVisible)
            _searchView.onKeyDown(e);
          else
          {
            switch (_view)
            {
              case ToolViews.Library:
                _library.onKeyDown(e);
                break;
            }
          }
          break;
      }
    }

    internal void animateIcon(Image source, ToolViews toViewHeader, bool toHeader)
    {
      FrameworkElement element = null;
      switch (toViewHeader)
      {
        case ToolViews.Dashboard:
          element = _dashboardBtn;
          break;
        case ToolViews.Library:
          element = _libraryBtn;
          break;
        default:
          return;
      }

      // Converts the centre of the target header button to screen coordinates and then into
      // _fullContentGrid coordinates, where the fly animation is drawn.
      Point flyTo = _fullContentGrid.PointFromScreen(element.PointToScreen(new Point(element.ActualWidth / 2, element.ActualHeight / 2)));
      UIHelpers.drawFlyAnimation(_fullContentGrid, source, flyTo, new TimeSpan(0, 0, 0, 0, ANIM_FLY_TIME_MS), 0.4, 0.6);
      // Once the flight time has passed, the dashboard header button blinks.
      Utils.performActionAfterTimeout(ANIM_FLY_TIME_MS, () =>
      {
        UIHelpers.animateBlink(_dashboardBtn, new TimeSpan(0, 0, 0, 0, ANIM_BLINK_MS));
      });
    }

    /// <summary>
    /// On first launch the library is forced, and an expired trial forces the library grid.
    /// Otherwise the view changes only if search results are showing or the dashboard is preferred;
    /// in every other case the current view stays.
    /// </summary>
    internal static void selectAppropriateViewOnShow()
    {
      if (App.Prefs.TutorialShown < 1) // 0 - not shown
      {
        Logging.PTLog("First tutorial page will be shown. Switch to library");
        Instance.switchViewForce(ToolViews.Library);
        Instance._libraryBtn.IsChecked = true;
      }
      else if (LicenseManager.License.IsTrialExpired())
      {
        Instance.switchViewForce(ToolViews.Library);
        Instance._libraryBtn.IsChecked = true;
        LibraryView.Instance.showLibraryGridView();
      }
      else
      {
        if (IsSearchPanelVisible || _preferDashOnShow)
        {
          IsSearchPanelVisible = false;
          Instance.switchViewForce(ToolViews.Dashboard);
          Instance._dashboardBtn.IsChecked = true;
        }
      }
    }

    internal static DashboardView Dashboard { get { return _dashboard; } }

    private void optionButtonClick(object sender, RoutedEventArgs e)
    {
      App.MainWnd.showPopupMenu();
    }

    internal static Grid MainGrid { get { return Instance._fullContentGrid; } }
  }
}
