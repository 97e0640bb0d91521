/*
 * Presents a data list as a read-only list of visuals that the derived class's createVisual builds
 * lazily, page by page. Reading an index finds the cached page holding it or builds one aligned to
 * a multiple of PageSize. Building a page drops cached pages more than one page away, so only the
 * area around recent reads stays in memory. Count always mirrors the source list, and every
 * mutating list member throws NotImplementedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ToolboxCommon
{
    public abstract class VirtualStorage<DataT, VisualT> : System.Collections.Generic.IList<VisualT>, System.Collections.IList where VisualT : class
    {
        public const int PAGE_SIZE_DEFAULT = 64;
        public static readonly TimeSpan PAGE_LIFE_TIME = TimeSpan.FromSeconds(1);

        /// <summary>
        /// A contiguous run of created visuals starting at startIndex; get takes an absolute list
        /// index and records the time of the read in lastTouch.
        /// </summary>
        protected  class Page<T>
        {
            public T[] data { get; private set; }
            public int startIndex { get; private set; }
            public DateTime lastTouch { get; private set; }
            
            public Page(T[] pageData, int index)
            {
                lastTouch = DateTime.UtcNow;
                data = pageData;
                startIndex = index;
            }

            public T get(int index)
            {
                lastTouch = DateTime.UtcNow;
                return data[index - startIndex];
            }
            
            public int size { get => data.Length; }

            public bool contains(int index)
            {
                return index >= startIndex && index < startIndex + data.Length;
            }
        }

        /// <summary>
        /// Page length and the alignment unit for startIndex values.
        /// </summary>
        public int PageSize { get; private set; } = PAGE_SIZE_DEFAULT;
        /// <summary>
        /// Cached pages kept sorted by startIndex, which getPage relies on to stop scanning early.
        /// </summary>
        private readonly List<Page<VisualT>> _pages = new List<Page<VisualT>>();
        protected readonly IList<DataT> _data;

        public int PagesCount { get { return _pages.Count; } }

        public VirtualStorage(IList<DataT>source = null, int pageSize = PAGE_SIZE_DEFAULT)
        {
            PageSize = pageSize;
            // A null source becomes an empty list, giving Count 0.
            _data = source ?? new List<DataT>();
        }

        protected abstract VisualT createVisual(DataT data);

        #region IListSource implementation

        object System.Collections.IList.this[int index] { get => this[index]; set => throw BORDER_EXCEPTION; }
        /// <summary>
        /// Indexes at or beyond Count return null instead of throwing. Otherwise the cached page is
        /// used or a new one built, so the first read inside a page creates all of its visuals.
        /// </summary>
        public VisualT this[int index]
        {
            get
            {
                if (index >= Count)
                {
                    return default(VisualT);
                }

                var page = getPage(index);
                if (page == null)
                {
                    page = createPage(index);
                }
                return page == null ? default(VisualT) : page.get(index);
            }

            set => throw BORDER_EXCEPTION;
        }

        /// <summary>
        /// Rounds the index down to its page start and builds up to PageSize visuals, fewer on the
        /// last page. Example: PageSize 64, Count 150 and index 130 give start 128 and 22 visuals.
        /// Distant pages are pruned before the new page is inserted at its sorted position.
        /// </summary>
        Page<VisualT> createPage(int index)
        {
            index -= index % PageSize;
            int pageSize = Math.Min(Count - index, PageSize);

            var pageData = new VisualT[pageSize];
            for (int ii = 0; ii < pageSize; ii++)
            {
                pageData[ii] = createVisual(_data[index + ii]);
            }

            Page<VisualT>page = new Page<VisualT>(pageData, index);
            
            cleanup(index);
            int insertPos = _pages.Count;
            for( int pos = 0, len = _pages.Count; pos < len; pos++ )
            {
                if( _pages[ pos ].startIndex > index )
                {
                    insertPos = pos;
                    break;
                }
            }
            _pages.Insert(insertPos, page);

            return page;
        }

        /// <summary>
        /// Removes pages whose start is more than one page away from pageStart. Example: with
        /// PageSize 64 and pageStart 128, pages starting at 64, 128 and 192 stay, while 0 and 256
        /// are dropped.
        /// </summary>
        public virtual  void cleanup( int pageStart )
        {
            int index = 0;
            while (index < _pages.Count)
            {
                if (_pages[index].startIndex < pageStart - PageSize || _pages[index].startIndex > pageStart + PageSize)
                {
                    _pages.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Empty by default; derived classes may override it.
        /// </summary>
        protected virtual void cleanupPage(Page<VisualT> page)
        {
        }

        /// <summary>
        /// Visits only visuals already created, in page order; nothing new is built.
        /// </summary>
        public void executeForCachedVisuals( Action<VisualT> actionOnItem )
        {
            foreach( var page in _pages )
            {
                foreach( var visual in page.data )
                {
                    actionOnItem( visual );
                }
            }
        }

        public VisualT findCachedVisual( Func<VisualT,bool> predicate )
        {
            foreach (var page in _pages)
            {
                foreach (var visual in page.data)
                {
                    if( predicate( visual ) )
                    {
                        return visual;
                    }
                }
            }

            return default(VisualT);
        }

        /// <summary>
        /// Same walk as executeForCachedVisuals, exposed as an iterator.
        /// </summary>
        public IEnumerator<VisualT> getCachedVisuals()
        {
            foreach (var page in _pages)
            {
                foreach (var visual in page.data)
                {
                    yield return visual ;
                }
            }
        }

        /// <summary>
        /// Linear scan over the sorted pages that returns null as soon as a page starts past index.
        /// </summary>
        Page<VisualT> getPage(int index)
        {
            for( int ii = 0, len = _pages.Count; ii < len; ii++ )
            {
                if( _pages[ ii ].startIndex > index )
                {
                    return null;
                }
                if( _pages[ ii ].contains( index ) )
                {
                    return _pages[ ii ];
                }
            }
            return null;
        }

        /// <summary>
        /// Goes through the indexer, so enumerating the whole list builds every page in turn, and
        /// cleanup discards the earlier ones along the way.
        /// </summary>
        public System.Collections.Generic.IEnumerator<VisualT> GetEnumerator()
        {
            for (int ii = 0; ii < Count; ii++)
                yield return this[ii];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Shared exception instance thrown by the unsupported members.
        /// </summary>
        private static readonly NotImplementedException BORDER_EXCEPTION = new NotImplementedException();

        public bool Contains(object value) { return Contains(value as VisualT); }
        /// <summary>
        /// Compares by reference against cached visuals only, so a visual whose page has been
        /// dropped is reported as absent.
        /// </summary>
        public bool Contains(VisualT item) { return findCachedVisual((x) => { return x == item; }) == item; }
        public int Count { get { return _data.Count; } }
        public bool IsReadOnly { get { return true; } }
        /// <summary>
        /// Returns -1 unless overridden, while the typed IndexOf throws unless overridden.
        /// </summary>
        public virtual int IndexOf(object value) { return -1; }

        public bool IsFixedSize { get { throw BORDER_EXCEPTION; } }
        public object SyncRoot { get { throw BORDER_EXCEPTION; } }
        public bool IsSynchronized { get { throw BORDER_EXCEPTION; } }

        public void Add(VisualT item) { throw BORDER_EXCEPTION; }
        public void Clear() { throw BORDER_EXCEPTION; }
        public void CopyTo(VisualT[] array, int arrayIndex) { throw BORDER_EXCEPTION; }
        public virtual int IndexOf(VisualT item) { throw BORDER_EXCEPTION; }
        public void Insert(int index, VisualT item) { throw BORDER_EXCEPTION; }
        public bool Remove(VisualT item) { throw BORDER_EXCEPTION; }
        public void RemoveAt(int index) { throw BORDER_EXCEPTION; }

        public int Add(object value) { throw BORDER_EXCEPTION; }
        public void Insert(int index, object value) { throw BORDER_EXCEPTION; }
        public void Remove(object value) { throw BORDER_EXCEPTION; }
        public void CopyTo(Array array, int index) { throw BORDER_EXCEPTION; }

        #endregion
    }
}
