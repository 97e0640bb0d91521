/*
 * A List of Duplicates that can start empty or as a copy of another list or sequence.
 */
using System.Collections.Generic;

namespace FindDuplicates
{
	internal class DuplicatesList : List<Duplicates>
	{
		public DuplicatesList() { }
		public DuplicatesList(DuplicatesList duplicates) : base(duplicates) { }
		public DuplicatesList(IEnumerable<Duplicates> duplicates) : base(duplicates) { }
	}
}
