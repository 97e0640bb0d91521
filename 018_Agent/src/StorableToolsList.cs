/*
 * Keeps an ordered, duplicate-free list of tool IDs stored as one semicolon-joined string in a
 * ToolPreferences dependency property. getIDs parses the string once and caches it in _ids. Each
 * change edits that cached list and writes it back through saveIDs, and getTools maps the IDs to
 * ToolInfo entries from ToolsCenter.Tools, dropping unknown IDs. RecentsList puts the newest use
 * first, hides favourites, caps the shown list at ToolsCenter.MAX_RECENT_TOOLS, ignores
 * reordering, and moves downloading or updating tools to the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolboxCommon;

namespace Agent
{
    internal class StorableToolsList
    {
        DependencyProperty _prop;
        ToolPreferences _prefs;
        /// <summary>
        /// Lazily filled cache of the stored IDs. Null means not yet read.
        /// </summary>
        List<string> _ids;

        internal StorableToolsList( ToolPreferences prefs, DependencyProperty prop )
        {
            _prop = prop;
            _prefs = prefs;
        }

        protected List<string> getIDs()
        {
            if ( _ids == null )
            {
                _ids = new List<string>();
                var str = _prefs.GetValue( _prop ) as string;
                if ( str == null )
                    str = "";
                // A missing or empty stored value splits into a single empty-string entry.
                // Distinct drops repeated IDs already in storage.
                _ids.AddRange( str.Split( ';' ).Distinct() );
            }
            return _ids;
        }

        protected void saveIDs( IEnumerable<string> ids )
        {
            // Every caller shown loads the list through getIDs first, so this branch is the one
            // taken. It replaces the cache with a deduplicated copy and persists it.
            if ( _ids != null )
            {
                _ids = new List<string>( ids.Distinct() );
                _prefs.SetValue( _prop, String.Join( ";", _ids ) );
            }
            else
            {
                _ids = null;
                _prefs.SetValue( _prop, "" );
            }
        }

        internal virtual bool add(ToolInfo ti)
        {
            if (ti == null)
                return false;
            List<string> ids = getIDs();
            // Adding an ID that is already present changes nothing and reports false.
            if (ids.Contains(ti.toolID))
                return false;
            ids.Add(ti.toolID);
            saveIDs(ids);
            return true;
        }

        internal virtual bool remove(ToolInfo ti)
        {
            List<string> ids = getIDs();
            if (ids.Remove(ti.toolID))
            {
                saveIDs(ids);
                return true;
            }
            return false;
        }

        internal bool hasTool(ToolInfo ti)
        {
            return getIDs().Contains(ti.toolID);
        }

        internal virtual IEnumerable<ToolInfo> getTools()
        {
            List<ToolInfo> rlt = new List<ToolInfo>();
            foreach (var id in getIDsForList() )
            {
                var t = ToolsCenter.Tools.FirstOrDefault(x => x.toolID == id);
                if (t != null)
                    rlt.Add(t);
            }
            return rlt;
        }

        protected virtual List<string> getIDsForList()
        {
            return getIDs();
        }

        internal virtual void insertBefore( ToolInfo tool, ToolInfo next )
        {
            List<string> ids = getIDs();
            ids.Remove( tool.toolID );
            // A null next, or one not in the list, appends at the end. Example: [A,B,C] with
            // insertBefore(C, A) removes C to get [A,B], finds A at 0, and gives [C,A,B].
            int index = next != null ? ids.IndexOf( next.toolID ) : ids.Count;
            if ( index < 0 )
                index = ids.Count;
            ids.Insert( index, tool.toolID );
            saveIDs( ids );
        }

        internal virtual int Count
        {
            // Counts the listed IDs, including any with no matching tool, so in RecentsList it is
            // the filtered, capped count.
            get { return getIDsForList().Count; }
        }
    }

    internal class RecentsList : StorableToolsList
    {
        internal RecentsList()
            : base( (ToolPreferences)App.Prefs, AgentPreferences.RecentToolsProp )
        {
        }

        internal override bool add(ToolInfo ti)
        {
            List<string> ids = getIDs();
            ids.Remove( ti.toolID );
            // Re-using a tool moves its ID to the front, so add always succeeds.
            ids.Insert( 0, ti.toolID );
            saveIDs( ids );
            updateList();
            return true;
        }

        internal override bool remove(ToolInfo ti)
        {
            if (base.remove(ti))
            {
                updateList();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: stored [A,F,B,C] with F a favourite and a cap of 2 gives [A,B]. The stored list
        /// itself keeps F and C.
        /// </summary>
        protected override List<string> getIDsForList()
        {
            var tmp = base.getIDsForList();
            var favs = new List<ToolInfo>(ToolsCenter.Favs.getTools());
            var rlt = new List<string>();
            foreach ( var id in tmp )
            {
                if ( favs.FirstOrDefault( x => x.toolID == id ) == null )
                {
                    rlt.Add( id );
                    if ( rlt.Count >= ToolsCenter.MAX_RECENT_TOOLS )
                        break;
                }
            }
            return rlt;
        }

        internal override void insertBefore( ToolInfo tool, ToolInfo next )
        {
            // ignore
        }

        /// <summary>
        /// Rebuilds the stored order, drops IDs with no tool in ToolsCenter.Tools, and moves
        /// downloading or updating tools to the front while keeping their relative order. Example:
        /// [A,B,C] with A updating and C downloading inserts A at 0, appends B, and inserts C at 1,
        /// giving [A,C,B].
        /// </summary>
        internal void updateList()
        {
            var ids = getIDs();
            var tmp = new List<string>( ids.Count );
            int cnt = 0;
            foreach ( var id in ids )
            {
                var ti = ToolsCenter.Tools.FirstOrDefault( x => x.toolID == id );
                if ( ti == null )
                    continue;
                if ( ti.State == ToolStates.Downloading || ti.State == ToolStates.Updating )
                {
                    tmp.Insert( cnt, ti.toolID );
                    ++cnt;
                }
                else
                {
                    tmp.Add( ti.toolID );
                }
            }
            saveIDs( tmp );
        }
    }
}
