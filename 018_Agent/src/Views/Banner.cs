using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace Agent.Views
{
  /// <summary>
  /// A strip shown at the top of a view panel (the general panel's main view, or the panel's own
  /// content grid); ViewPanel keeps at most one.
  /// </summary>
  public abstract class Banner : UserControl
  {
    public enum BannerTypes { Trial, Bonus, ReferralInvite, GreetingBanner, FirstLaunchTutorial }

    protected ViewPanel ParentPanel { get; }
    protected NotificationWnd.NoticeType NoticeType { get; }

    protected Banner()
    {
    }

    protected Banner(ViewPanel parent, NotificationWnd.NoticeType noticeType)
    {
      ParentPanel = parent;
      NoticeType = noticeType;
      VerticalAlignment = VerticalAlignment.Top;
      Panel host = (parent as GeneralPanel)?._mainView.Content as Panel ?? parent.Content as Panel;
      if (host != null)
      {
        Grid.SetRowSpan(this, 1);
        Panel.SetZIndex(this, 2);
        host.Children.Add(this);
      }
    }

    internal abstract BannerTypes BannerType { get; }

    internal virtual void updateInfo()
    {
    }

    /// <summary>
    /// Takes the banner off its panel for good.
    /// </summary>
    internal void remove()
    {
      (Parent as Panel)?.Children.Remove(this);
      if (ParentPanel?.Banner == this)
        ParentPanel.destroyAllBanners();
    }
  }
}
