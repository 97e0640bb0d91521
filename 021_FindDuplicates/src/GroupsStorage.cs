/*
 * Creates GroupItem rows for the duplicate sets through VirtualStorage, with 64 passed to the base
 * constructor.
 */
using System.Collections.Generic;
using ToolboxCommon;

namespace FindDuplicates
{
	public class GroupsStorage : VirtualStorage<Duplicates, GroupItem>
	{
		public GroupsStorage( List<Duplicates> dups ) : base( dups, 64 )
		{
		}

		protected override GroupItem createVisual( Duplicates data )
		{
			return new GroupItem( data );
		}

		protected override void cleanupPage( Page<GroupItem> page )
		{
			// Unsubscribing first stops the sets from holding and updating rows on a page being
			// cleaned up.
			foreach ( var group in page.data )
				group.detachItem();

			base.cleanupPage( page );
		}
	}
}
