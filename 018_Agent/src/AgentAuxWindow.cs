/*
 * Auxiliary window that, on load, tells the main window it is being shown when one exists, and
 * carries a main-window hiding setting.
 */
using ToolboxCommon;

namespace Agent
{
  public class AgentAuxWindow : AuxWindow
  {
    public HideReasons HideMainWindow { get; set; } = HideReasons.HasTaskbarIcon;
    public enum HideReasons { Never, HasTaskbarIcon, Always }

    public AgentAuxWindow() { }

    protected override void onLoad()
    {
      if(null != App.MainWnd)
      {
        App.MainWnd.onAuxWindowShow(this);
      }
    }
  }
}
