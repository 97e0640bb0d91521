/*
 * Keeps the user's keyboard shortcuts for tools in a list loaded from and saved back to a JSON
 * string in the preferences. Entries are bound to system-wide hotkeys on the main window. Each
 * shortcut's id is either a registered hotkey id or negative when not currently registered. add
 * and replace first test a key combination by registering it, and keep or drop that registration
 * on request. register and unregister bind or release the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolboxCommon;
using System.Web.Script.Serialization;

namespace Agent
{
    internal class ShortcutInfo
    {
        /// <summary>
        /// Shared by all instances and incremented on every registration attempt, including failed
        /// ones, so hotkey ids start at 1 and are never handed out twice.
        /// </summary>
        static int _id = 0;

        private List<Shortcut> _shortcuts = new List<Shortcut>();

        /// <summary>
        /// Expects a JSON array of objects with T (tool id), K (key as int) and M (modifiers as
        /// int). Entries whose tool is unknown or whose K is not an int are skipped. A missing
        /// modifier leaves the default.
        /// </summary>
        internal ShortcutInfo()
        {
            _shortcuts.Clear();
            try
            {
                JavaScriptSerializer s = new JavaScriptSerializer();
                object[] objs = s.DeserializeObject(App.Prefs.Shortcuts) as object[];
                if (objs != null)
                {
                    foreach (var obj in objs)
                    {
                        var d = obj as IDictionary<string, object>;
                        // A missing T or K key throws, which abandons the remaining entries but
                        // keeps those already added.
                        string toolid = d["T"] as string;

                        Shortcut shortcut = new Shortcut();
                        shortcut.tool = App.Tools.Tools.FirstOrDefault(x => x.toolID == toolid);

                        if (shortcut.tool != null)
                        {
                            object keyValue = d["K"];
                            if (keyValue is int)
                            {
                                shortcut.key = (Key)Convert.ToInt32(keyValue);
                                object modifierValue = d["M"];
                                if (modifierValue is int)
                                    shortcut.modifier = (ModifierKeys)Convert.ToInt32(modifierValue);

                                _shortcuts.Add(shortcut);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Can't parse shortcuts: {0}", ex);
            }
        }

        /// <summary>
        /// Writes each shortcut in the same K/M/T form the constructor reads; ids are not
        /// persisted.
        /// </summary>
        internal void save()
        {
            List<object> objs = new List<object>();
            foreach (var shortcut in _shortcuts)
                objs.Add(new { K = (int)shortcut.key, M = (int)shortcut.modifier, T = shortcut.tool.toolID });

            JavaScriptSerializer s = new JavaScriptSerializer();
            App.Prefs.Shortcuts = s.Serialize(objs);
        }

        /// <summary>
        /// Only shortcuts with a negative id are registered, each under a fresh id, so calling this
        /// twice does not register anything twice.
        /// </summary>
        internal void register()
        {
            for (int i = 0; i < _shortcuts.Count; i++)
            {
                var shortcut = _shortcuts[i];
                if (shortcut.id < 0)
                {
                    shortcut.id = ++_id;
                    Win32Api.RegisterKeyShortcut(App.MainWnd.Handle, shortcut.id, shortcut.modifier, shortcut.key);
                }
            }
        }

        /// <summary>
        /// Out-of-range indexes return null rather than throwing.
        /// </summary>
        internal Shortcut this[int index]
        {
            get
            {
                if (index < 0 || index >= _shortcuts.Count)
                    return null;
                else
                    return _shortcuts[index];
            }
        }

        internal int Count { get { return _shortcuts.Count;} }

        internal Shortcut find(int id)
        {
            return _shortcuts.FirstOrDefault(x => x.id == id);
        }

        internal Shortcut find(Key key, ModifierKeys modifier)
        {
            return _shortcuts.FirstOrDefault(x => x.key == key && x.modifier == modifier);
        }

        internal Shortcut find(ToolInfo tool)
        {
            return _shortcuts.FirstOrDefault(x => x.tool == tool);
        }

        internal Shortcut find(string toolID)
        {
            return _shortcuts.FirstOrDefault(x => x.tool.toolID == toolID);
        }

        /// <summary>
        /// Test-registers the combination under a new id. On success it replaces any shortcut
        /// already using the same key and modifiers, appends the new one, saves, and returns it,
        /// with prev set to the displaced entry or null. On failure it returns null, with prev set
        /// to a list entry that holds the same combination, if any.
        /// </summary>
        internal Shortcut add(ToolInfo tool, Key key, ModifierKeys modifier, bool keepRegistered, out Shortcut prev)
        {
            if (Win32Api.RegisterKeyShortcut(App.MainWnd.Handle, ++_id, modifier, key))
            {
                if (!keepRegistered)//Register the hotkey to test, but unregister if not selected to be registered forever
                    Win32Api.UnregisterHotKey(App.MainWnd.Handle, _id);

                if ((prev = this.find(key, modifier)) != null)
                    _shortcuts.Remove(prev);

                // For example, with _id at 5 and keepRegistered false, hotkey 6 is registered then
                // released, and the new entry stores -1.
                _shortcuts.Add(new Shortcut() { tool = tool, modifier = modifier, key = key, id = keepRegistered ? _id : -1 });

                this.save();

                // The entry just appended is the last one in the list.
                return _shortcuts.Last();
            }
            else
            {
                prev = this.find(key, modifier);
                return null;
            }
        }

        /// <summary>
        /// Returns the removed shortcut, or null when the tool had none; the hotkey is released
        /// only if it was registered.
        /// </summary>
        internal Shortcut remove(ToolInfo tool)
        {
            Shortcut shortcut = this.find(tool);
            if (shortcut != null)
            {
                _shortcuts.Remove(shortcut);

                if (shortcut.id >= 0)
                    Win32Api.UnregisterHotKey(App.MainWnd.Handle, shortcut.id);
                this.save();
            }

            return shortcut;
        }

        /// <summary>
        /// Marking each entry -1 lets a later register call bind them again with fresh ids. Nothing
        /// is saved, because ids are not persisted.
        /// </summary>
        internal void unregister()
        {
            foreach (var shortcut in _shortcuts)
            {
                if (shortcut.id >= 0)
                {
                    Win32Api.UnregisterHotKey(App.MainWnd.Handle, shortcut.id);
                    shortcut.id = -1;
                }
            }
        }

        /// <summary>
        /// Test-registers the new combination first. On failure it returns false and the shortcut
        /// keeps its old key, modifiers and id. On success it updates the shortcut in place and
        /// saves.
        /// </summary>
        internal bool replace (Shortcut shortcut, Key key, ModifierKeys modifiers, bool keepRegistered)
        {
            if (!Win32Api.RegisterKeyShortcut(App.MainWnd.Handle, ++_id, modifiers, key))
            {
                return false;
            }
            else
            {
                if (keepRegistered)
                    shortcut.id = _id;
                else
                {
                    Win32Api.UnregisterHotKey(App.MainWnd.Handle, _id);
                    shortcut.id = -1;
                }

                shortcut.key = key;
                shortcut.modifier = modifiers;

                save();

                return true;
            }
        }
    }
}
