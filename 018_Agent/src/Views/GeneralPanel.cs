/*
 * Acts as the general licence panel. It exposes its footer, reload throbber and main view through
 * a static Instance. It hides greeting, tutorial and referral banners while search results are
 * shown, and it closes search when the panel is switched away.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Agent.Overlays;
using Agent.UI;
using ToolboxCommon;

namespace Agent.Views
{
  public partial class GeneralPanel : ViewPanel
  {
    internal static GeneralPanel Instance { get; private set; }

    public GeneralPanel()
    {
      Instance = this;
      InitializeComponent();
    }

    public override LicensePanels PanelType
    {
      get
      {
        return LicensePanels.General;
      }
    }

    internal static MainFooter Footer
    {
      get { return Instance._footer; }
    }

    internal override bool isBannerSupported(Banner.BannerTypes type)
    {
      switch (type)
      {
        case Banner.BannerTypes.GreetingBanner:
        case Banner.BannerTypes.FirstLaunchTutorial:
          return !MainView.IsSearchPanelVisible;
        case Banner.BannerTypes.ReferralInvite:
          // Since PanelType returns General in this class, this case yields false here.
          return !MainView.IsSearchPanelVisible && PanelType != LicensePanels.General;
      }
      return base.isBannerSupported(type);
    }

    internal override void panelSwitching()
    {
      base.panelSwitching();
      MainView.IsSearchPanelVisible = false;
    }

    /// <summary>
    /// While the throbber shows, the main view is disabled and dimmed to 60% opacity; hiding the
    /// throbber restores both.
    /// </summary>
    internal static void updateThrobber(bool throbberVisible)
    {
      if (throbberVisible)
      {
        Instance._toolsReloadThrobber.Visibility = Visibility.Visible;
        Instance._mainView.IsEnabled = false;
        Instance._mainView.Opacity = 0.6;
      }
      else
      {
        Instance._toolsReloadThrobber.Visibility = Visibility.Collapsed;
        Instance._mainView.IsEnabled = true;
        Instance._mainView.Opacity = 1;
      }
    }

    /// <summary>
    /// Changes only IsEnabled and leaves opacity as it is, so it does not undo the throbber's
    /// dimming.
    /// </summary>
    internal static void enableMainView(bool enable)
    {
      Instance._mainView.IsEnabled = enable;
    }
  }
}
