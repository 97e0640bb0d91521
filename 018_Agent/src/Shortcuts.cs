/*
 * Keeps the global shortcuts in a list that is loaded from the preferences on first use, registers
 * each one as a Win32 hotkey of the main window and maps a pressed hotkey's id back to its
 * shortcut. add, replace and remove change the list, update the registration and write the whole
 * list back to the preferences as JSON. Ids come from a counter that only grows, so each
 * registration gets a new id; unregistering resets a shortcut's id to -1. onHotKey shows the main
 * window for the agent's own shortcut and launches the matching tool for any other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Input;
using ToolboxCommon;

namespace Agent
{
    /// <summary>
    /// A global hotkey of a tool (or of the agent itself, ToolsCenter.AgentToolInfo). id is the
    /// hotkey id registered on the main window, -1 while not registered.
    /// </summary>
    internal class Shortcut
    {
        internal string toolID;
        internal Key key;
        internal ModifierKeys modifier;
        internal int id = -1;

        internal string hotKeyString => getHotKeyString(modifier, key);

        /// <summary>
        /// E.g. "Ctrl + Shift + K"; the modifiers alone while no key is chosen yet.
        /// </summary>
        internal static string getHotKeyString(ModifierKeys modifiers, Key key)
        {
            // Modifiers always come in the order Ctrl, Alt, Shift, Win, whatever the flags; with
            // no modifiers and no key the result is an empty string.
            var parts = new List<string>();
            if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
            if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
            if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
            if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
            if (key != Key.None) parts.Add(key.ToString());
            return string.Join(" + ", parts);
        }
    }

    /// <summary>
    /// The global shortcuts, stored in AgentPreferences.Shortcuts as JSON [{K: key, M: modifiers,
    /// T: tool ID}] and registered as hotkeys of the main window (WM_HOTKEY ends in onHotKey).
    /// </summary>
    internal static class Shortcuts
    {
        static List<Shortcut> _shortcuts;
        static int _lastId = 0;

        static List<Shortcut> List
        {
            get
            {
                // Loaded once; after that the list in memory is the one that counts, and save()
                // overwrites the preference from it.
                if (_shortcuts == null)
                    _shortcuts = load(App.Prefs.Shortcuts);
                return _shortcuts;
            }
        }

        internal static List<Shortcut> load(string json)
        {
            var list = new List<Shortcut>();
            try
            {
                if (new JavaScriptSerializer().DeserializeObject(json ?? "") is object[] objs)
                {
                    foreach (var d in objs.OfType<IDictionary<string, object>>())
                    {
                        // Entries without a string T or an int K are skipped. M is optional, and a
                        // missing or non-int M leaves the modifier at ModifierKeys.None.
                        if (d.TryGetValue("T", out object t) && t is string toolID && d.TryGetValue("K", out object k) && k is int)
                        {
                            var sh = new Shortcut { toolID = toolID, key = (Key)(int)k };
                            if (d.TryGetValue("M", out object m) && m is int)
                                sh.modifier = (ModifierKeys)(int)m;
                            list.Add(sh);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // JSON that can't be parsed is logged, and the list comes back empty rather than
                // the exception going further.
                Logging.PTLog("Can't parse shortcuts: {0}", ex);
            }
            return list;
        }

        internal static string serialize(IEnumerable<Shortcut> list)
        {
            // Only key, modifiers and tool ID are written. The registration id is not stored, so
            // every loaded shortcut starts unregistered at -1.
            return new JavaScriptSerializer().Serialize(list.Select(x => new { K = (int)x.key, M = (int)x.modifier, T = x.toolID }).ToList());
        }

        static void save()
        {
            App.Prefs.Shortcuts = serialize(List);
        }

        internal static Shortcut find(string toolID)
        {
            return List.FirstOrDefault(x => x.toolID == toolID);
        }

        /// <summary>
        /// Returns the first match; nothing in the list keeps two shortcuts from sharing the same
        /// keys.
        /// </summary>
        internal static Shortcut find(Key key, ModifierKeys modifier)
        {
            return List.FirstOrDefault(x => x.key == key && x.modifier == modifier);
        }

        internal static Shortcut find(int id)
        {
            return List.FirstOrDefault(x => x.id == id);
        }

        internal static Shortcut add(string toolID, Key key, ModifierKeys modifier)
        {
            var shortcut = new Shortcut { toolID = toolID, key = key, modifier = modifier };
            List.Add(shortcut);
            // The shortcut is kept and saved even if registration fails, and its id then stays -1.
            registerOne(shortcut);
            save();
            return shortcut;
        }

        internal static bool replace(Shortcut shortcut, Key key, ModifierKeys modifier)
        {
            unregisterOne(shortcut);
            shortcut.key = key;
            shortcut.modifier = modifier;
            // Saving comes before registering, so the new keys are stored even when registration
            // fails and false is returned.
            save();
            return registerOne(shortcut);
        }

        internal static void remove(Shortcut shortcut, bool unregister)
        {
            if (unregister)
                unregisterOne(shortcut);
            List.Remove(shortcut);
            save();
        }

        internal static void register()
        {
            foreach (var shortcut in List)
                registerOne(shortcut);
        }

        internal static void unregister()
        {
            foreach (var shortcut in List)
                unregisterOne(shortcut);
        }

        static bool registerOne(Shortcut shortcut)
        {
            // A shortcut already registered counts as success without a second registration.
            // Without a main window nothing is registered and false is returned.
            if (shortcut.id >= 0 || App.MainWnd == null)
                return shortcut.id >= 0;
            // The counter advances even when registration fails, so ids can have gaps: the first
            // call gives 1, the next 2, whatever the outcome of the first.
            int id = ++_lastId;
            if (!Win32Api.RegisterKeyShortcut(App.MainWnd.Handle, id, shortcut.modifier, shortcut.key))
            {
                Logging.PTLog("Can't register shortcut {0} of {1}", shortcut.hotKeyString, shortcut.toolID);
                return false;
            }
            shortcut.id = id;
            return true;
        }

        static void unregisterOne(Shortcut shortcut)
        {
            if (shortcut.id >= 0 && App.MainWnd != null)
                Win32Api.UnregisterHotKey(App.MainWnd.Handle, shortcut.id);
            // The id is reset in every case, so a later registerOne registers again even when
            // there was no window to unregister from.
            shortcut.id = -1;
        }

        /// <summary>
        /// A registered hotkey was pressed: the agent's own shortcut shows its window, a tool's
        /// launches the tool.
        /// </summary>
        internal static void onHotKey(int id)
        {
            var shortcut = find(id);
            if (shortcut == null)
                return;
            // The agent's own shortcut is checked before the tool list is searched.
            if (shortcut.toolID == ToolsCenter.AgentToolInfo.toolID)
            {
                App.MainWnd.showPanel(true);
                return;
            }
            // A tool ID with no matching tool does nothing.
            var tool = ToolsCenter.Tools.FirstOrDefault(x => x.toolID == shortcut.toolID);
            if (tool != null)
                ToolsUtils.launchTool(tool, LaunchType.ByShortcut, Views.MainView.CurrentView);
        }
    }
}
