/*
 * Wraps a DuplicatesList and hands out its size and slices of it, so a caller can load it page by
 * page.
 */
using System.Collections.Generic;

namespace FindDuplicates {

  public class DataStorage {

    private readonly DuplicatesList _items;

    internal DataStorage( DuplicatesList items ) {
      _items = items;
    }
    internal IList<Duplicates> fetchRange( int start, int count ) {
      // Clips the range at the list's end: with 100 items, start 90 and count 30 give count 10.
      if ( start + count >= _items.Count )
        count = _items.Count - start;
      return _items.GetRange( start, count );
    }
    internal int fetchCount() {
      return _items.Count;
    }
  }
}
