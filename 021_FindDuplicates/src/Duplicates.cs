/*
 * Holds one set of identical files with their shared size and display name. The selected and error
 * counts are recomputed from the list on every read, and raiseRefresh tells listeners to redraw.
 */
using System.Collections.Generic;
using System.Linq;

namespace FindDuplicates
{
    public class Duplicates
    {
        internal event System.Action RefreshData;

        internal List<FileInfo> files = new List<FileInfo>();
		internal long size;
		internal string name;

		internal int Selected
		{
			get { return files.Count( x => x.selected ); }
		}

		internal int total
		{
			get { return files.Count; }
		}

		internal bool hasErrors
		{
			get { return files.Any( x => x.removeError ); }
		}

		internal void raiseRefresh()
		{
			RefreshData?.Invoke();
		}
	}
}
