/*
 * Provides WPF command objects for the shortcut list. A shared base makes every command always
 * executable and passes the command parameter to performAction only when it has the expected type.
 * The edit and remove commands act on ToolShortcut items, and the third opens a context menu.
 */
using Agent.Overlays;
using Agent.Views;
using System;
using System.Windows.Input;

namespace Agent
{
  /// <summary>
  /// Pairs a tool with its key-combination text. Both values are fixed at construction.
  /// </summary>
  public class ToolShortcut
  {
    public ToolInfo Tool { get; }
    public string KeysCombination { get; }

    internal ToolShortcut(ToolInfo tool, string keysCombination)
    {
      Tool = tool;
      KeysCombination = keysCombination;
    }
  }

  public abstract class ShortcutCommandBase<T> : ICommand where T : class
  {
    /// <summary>
    /// The accessors are empty, so handlers are never stored or raised. That matches CanExecute
    /// always returning true.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }
    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      // A parameter of any other type, including null, is silently ignored.
      if (parameter is T tsh)
      {
        performAction(tsh);
      }
    }
    protected abstract void performAction(T tsh);
  }

  public class ShortcutEditCommand : ShortcutCommandBase<ToolShortcut>
  {
    public static ShortcutEditCommand Instance { get; } = new ShortcutEditCommand();

    protected override void performAction(ToolShortcut tsh)
    {
      Overlay.showBanner(OverlayPanels.AddShortcutView, tsh.Tool);
    }
  }

  public class ShortcutRemoveCommand : ShortcutCommandBase<ToolShortcut>
  {
    public static ShortcutRemoveCommand Instance { get; } = new ShortcutRemoveCommand();

    protected override void performAction(ToolShortcut tsh)
    {
      // Lookup is by tool ID. If no shortcut is registered nothing changes, and the preferences
      // panel is updated only when it is the current view.
      Shortcut sh = Shortcuts.find(tsh.Tool.toolID);
      if (sh != null)
      {
        Shortcuts.remove(sh, true);
        ViewsManager.getCurrent<PreferencesPanel>()?.removeToolShortcut(tsh);
      }
    }
  }

  public class ShortcutsCtxMenuOpenCommand : ShortcutCommandBase<System.Windows.Controls.ContextMenu>
  {
    public static ShortcutsCtxMenuOpenCommand Instance { get; } = new ShortcutsCtxMenuOpenCommand();

    protected override void performAction(System.Windows.Controls.ContextMenu ctx)
    {
      ctx.IsOpen = true;
    }
  }
}
