/*
 * Shows the Duplicates held by a DataStorage as a read-only list of GroupItem, loading them in
 * pages on demand. The indexer maps an index to a page and an offset and requests that page, plus
 * a neighbour when the offset lies in that half of the page. It then drops pages that have not
 * been touched for a second, except page 0. Count is fetched once and cached, with -1 meaning not
 * yet loaded. The remove, update, setOpacity, checkAndUpdate and find methods scan only the pages
 * held in memory.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls;

namespace FindDuplicates {
  public class VirtualStorage : IList<GroupItem>, IList {

    private readonly DataStorage _storage;

    /// <summary>
    /// Index 47 maps to page 1, offset 17.
    /// </summary>
    private readonly int _pageSize = 30;

    /// <summary>
    /// The value -1 makes the Count getter fetch from storage. remove sets it back to -1.
    /// </summary>
    private int _count = -1;
    private readonly Dictionary<int, IList<GroupItem>> _pages = new Dictionary<int, IList<GroupItem>>();
    /// <summary>
    /// Holds the last access time of each page, which cleanupPages checks.
    /// </summary>
    private readonly Dictionary<int, DateTime> _pageTouchTimes = new Dictionary<int, DateTime>();

    #region Construction

    public VirtualStorage( DataStorage storage ) {
      _storage = storage;
    }

    #endregion

    #region IList<TItem> Members

    public virtual int Count {
      get {
        if ( this._count == -1 )
          this.loadCount();
        return this._count;
      }
      protected set { _count = value; }
    }

    public GroupItem this[int index] {
      get {
        int pageIndex = index / _pageSize;
        int pageOffset = index % _pageSize;

        // the requested page is loaded, and the neighbouring page too
        // when the index lies in its nearer half
        this.requestPage( pageIndex );

        // Offset 17 is more than 15, so page 2 is requested too when page 1 is below Count / 30.
        // At offset exactly 15 no neighbour is loaded.
        if ( pageOffset > _pageSize / 2 && pageIndex < ( Count / _pageSize ) )
          this.requestPage( pageIndex + 1 );

        if ( pageOffset < _pageSize / 2 && pageIndex > 0 )
          this.requestPage( pageIndex - 1 );

        // Runs after the requests, so pages touched in this call have fresh times and survive.
        cleanupPages();

        // The slot holds null only while a load has not filled it.
        if ( _pages[pageIndex] == null )
          return null;
        return _pages[pageIndex][pageOffset];
      }
      set {
        throw new System.NotSupportedException();
      }
    }

    private void cleanupPages() {
      // Loops over a copy of the keys because entries are removed from both dictionaries during
      // the loop.
      foreach ( int pageIndex in new List<int>( _pageTouchTimes.Keys ) ) {
        // Page 0 is always kept. Any other page untouched for more than 1000 ms is evicted and
        // reloaded on next access.
        if ( pageIndex != 0 && ( DateTime.Now - _pageTouchTimes[pageIndex] ).TotalMilliseconds > 1000 ) {
          _pages.Remove( pageIndex );
          _pageTouchTimes.Remove( pageIndex );
        }
      }
    }

    #endregion

    #region IList Members

    object IList.this[int index] {
      get { return this[index]; }
      set { throw new NotSupportedException(); }
    }
    #endregion

    #region IEnumerable<TItem> Members

    public IEnumerator<GroupItem> GetEnumerator() {
      // Goes through the indexer, so enumerating loads and evicts pages as it goes.
      for ( int i = 0; i < Count; i++ )
        yield return this[i];
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }

    #endregion

    #region ICollection<TItem> Members

    public void Add( GroupItem item ) {
      throw new NotSupportedException();
    }

    int IList.Add( object value ) {
      throw new NotSupportedException();
    }

    bool IList.Contains( object value ) {
      return this.Contains( (GroupItem)value );
    }

    public bool Contains( GroupItem item ) {
      return true;
    }

    public void Clear() {
      throw new NotSupportedException();
    }

    int IList.IndexOf( object value ) {
      return this.IndexOf( (GroupItem)value );
    }

    public int IndexOf( GroupItem item ) {
      return -1;
    }

    public void Insert( int index, GroupItem item ) {
      throw new NotSupportedException();
    }

    void IList.Insert( int index, object value ) {
      this.Insert( index, (GroupItem)value );
    }

    public void RemoveAt( int index ) {
      throw new NotSupportedException();
    }

    void IList.Remove( object value ) {
      throw new NotSupportedException();
    }

    public bool Remove( GroupItem item ) {
      throw new NotSupportedException();
    }

    public void CopyTo( GroupItem[] array, int arrayIndex ) {
      throw new NotSupportedException();
    }

    void ICollection.CopyTo( System.Array array, int index ) {
      throw new NotSupportedException();
    }

    public object SyncRoot {
      get { return this; }
    }

    public bool IsSynchronized {
      get { return false; }
    }

    public bool IsReadOnly {
      get { return true; }
    }

    public bool IsFixedSize {
      get { return false; }
    }
    #endregion

    #region Virtualization logic
    protected virtual void populatePage( int pageIndex, IList<GroupItem> page ) {
      // Stores the page only if its slot still exists, as requestPage creates it before loading.
      if ( _pages.ContainsKey( pageIndex ) )
        _pages[pageIndex] = page;
    }

    protected virtual void requestPage( int pageIndex ) {
      // A first request adds a null slot and a timestamp before loading, so populatePage finds the
      // key. A repeated request only refreshes the timestamp.
      if ( !_pages.ContainsKey( pageIndex ) ) {
        _pages.Add( pageIndex, null );
        _pageTouchTimes.Add( pageIndex, DateTime.Now );
        this.loadPage( pageIndex );
      } else {
        _pageTouchTimes[pageIndex] = DateTime.Now;
      }
    }

    protected virtual void loadCount() {
      this.Count = this.fetchCount();
    }

    protected virtual void loadPage( int pageIndex ) {
      this.populatePage( pageIndex, this.fetchPage( pageIndex ) );
    }

    #endregion
    protected IList<GroupItem> fetchPage( int pageIndex ) {
      var list = new List<GroupItem>();
      // Page 2 covers items 60 to 89. The last page may be shorter because fetchRange clips the
      // range. Each Duplicates is wrapped in a new GroupItem.
      foreach ( var item in _storage.fetchRange( pageIndex * _pageSize, _pageSize ) )
        list.Add(new GroupItem(item));
      return list;
    }
    protected int fetchCount() {
      return _storage.fetchCount();
    }

    internal void remove( Duplicates dups ) {
      // iterating through all loaded pages, and removing when needed
      foreach ( var kv in _pages )
        foreach ( var v in kv.Value ) {
          // Items are compared by reference.
          if ( v.Item == dups ) {
            kv.Value.Remove( v );
            _count = -1;
            // After a removal, all pages and the count are dropped so the next access reloads from
            // storage. The method returns at once because the page list was modified during its
            // own enumeration.
            _pages.Clear();
            _pageTouchTimes.Clear();
            return;
          }
        }
    }

    internal void update() {
      // iterating through all loaded pages, and redrawing
      foreach ( var kv in _pages )
        foreach ( var v in kv.Value ) {
          v.update();
        }
    }
    internal void setOpacity( double opacity ) {
      // iterating through all loaded pages, and setting the opacity
      foreach ( var kv in _pages )
        foreach ( var v in kv.Value ) {
          v.Opacity = opacity;
        }
    }

    internal void checkAndUpdate( Duplicates dups ) {
      // iterating through all loaded pages, and redrawing when needed
      foreach ( var kv in _pages )
        foreach ( var v in kv.Value ) {
          // Only the first GroupItem on a loaded page that wraps dups is refreshed. If dups is not
          // on a loaded page, nothing happens.
          if ( v.Item == dups ) {
            v.updateAll();
            return;
          }
        }
    }

    /// <summary>
    /// Exposes the live dictionary, not a copy.
    /// </summary>
    internal Dictionary<int, IList<GroupItem>> Pages {
      get { return _pages; }
    }
    /// <summary>
    /// Returns null when dups is not on a loaded page, even if storage holds it.
    /// </summary>
    internal GroupItem find( Duplicates dups ) {
      foreach ( var kv in _pages )
        foreach ( var v in kv.Value ) {
          if ( v.Item == dups )
            return v;
        }
      return null;
    }
  }
}
