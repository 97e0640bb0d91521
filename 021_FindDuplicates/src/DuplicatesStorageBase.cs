/*
 * Holds a list of duplicate groups built either by wrapping base entities or from existing groups
 * via createCopy, and sorts it by the stored or given characteristic and direction. Small types
 * describe one listed location, the outcome of removing one group's files, and a list of such
 * outcomes. RestorationPoint takes a storage and a RemoveResultsList, keeps a createCopy of the
 * storage, totals the removed bytes and gathers the files to restore.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace FindDuplicates
{
  /// <summary>
  /// Both constructors pass every entity through the virtual addEntity, so an override runs while
  /// the base constructor is still executing, before the derived constructor body.
  /// </summary>
  public class DuplicatesStorageBase
  {
    public IReadOnlyList<DuplicatesEntity> Items { get { return _items; } }
    protected List<DuplicatesEntity> _items = new List<DuplicatesEntity>();

    public DuplicatesStorageBase(IEnumerable<DuplicatesEntityBase> items)
    {
      foreach(DuplicatesEntityBase e in items)
        addEntity(new DuplicatesEntity(e));
    }

    /// <summary>
    /// Each entity is added as the result of its createCopy, not as the passed instance.
    /// </summary>
    public DuplicatesStorageBase(IEnumerable<DuplicatesEntity> items)
    {
      foreach(DuplicatesEntity e in items)
        addEntity(e.createCopy());
    }

    protected virtual void addEntity(DuplicatesEntity entity) 
    {
      _items.Add(entity);
    }

    internal void sort() { sort(App.Prefs.SortType, App.Prefs.SortDirection); }
    
    /// <summary>
    /// Sorts the groups in place; the descending branches negate the comparison, e.g. sizes 10, 30,
    /// 20 become 30, 20, 10. List.Sort is unstable, so groups with equal keys may change order. A
    /// characteristic outside the three cases leaves the group order alone.
    /// </summary>
    internal void sort(SortCharacteristics sortChar, SortDirections sortDir)
    {
      switch (sortChar) {

        case SortCharacteristics.Name:
          if (sortDir == SortDirections.Ascenting)
            _items.Sort((DuplicatesEntity x, DuplicatesEntity y) => x.Name.CompareTo(y.Name));
          else
            _items.Sort((DuplicatesEntity x, DuplicatesEntity y) => -x.Name.CompareTo(y.Name));
          break;

        case SortCharacteristics.Size:
          if (sortDir == SortDirections.Ascenting)
            _items.Sort((DuplicatesEntity x, DuplicatesEntity y) => x.Size.CompareTo(y.Size));
          else
            _items.Sort((DuplicatesEntity x, DuplicatesEntity y) => -x.Size.CompareTo(y.Size));
          break;

        case SortCharacteristics.FileType:
          if (sortDir == SortDirections.Ascenting)
            _items.Sort((DuplicatesEntity x, DuplicatesEntity y) => x.Ext.CompareTo(y.Ext));
          else
            _items.Sort((DuplicatesEntity x, DuplicatesEntity y) => -x.Ext.CompareTo(y.Ext));
          break;
      }
      // Only Name and FileType, or an unhandled characteristic, go on to sort the files inside
      // each group with the same settings; Size orders the groups alone.
      if(sortChar != SortCharacteristics.Size)
        foreach (var ed in _items)
          ed.sortFiles(sortChar, sortDir);
    }
  }

  public class LocationItem
  {
    public string         FullPath  { get; }
    public string         Filename  { get; }
    public ImageSource    Icon      { get; }

    /// <summary>
    /// Filename is the last path segment, e.g. "C:\a\b.txt" gives "b.txt", and is empty for a path
    /// ending in a separator.
    /// </summary>
    internal LocationItem(string path)
    {
      FullPath = path;
      Filename = System.IO.Path.GetFileName(path);
      Icon = App.Icons[path];
    }
  }

  /// <summary>
  /// Результат удаления повторяющихся файлов одной группы
  /// </summary>
  internal class RemoveResults
  {
    /// <summary>
    /// The group these results belong to; RestorationPoint multiplies its Size by the Removed
    /// count.
    /// </summary>
    internal DuplicatesEntityBase Dups { get; }
    /// <summary>
    /// Файлы, которые были успешно удалены
    /// </summary>
    internal List<FileInfo> Removed { get; } = new List<FileInfo>();
    /// <summary>
    /// Файлы, свойства которых были изменены
    /// </summary>
    internal List<FileInfo> Changed { get; } = new List<FileInfo>();
    /// <summary>
    /// Файлы, которые не удалось удалить
    /// </summary>
    internal List<FileInfo> Error { get; } = new List<FileInfo>();
    /// <summary>
    /// Файлы, которые были удалены резерватором, но которые не были удалены
    /// из "Корзины"
    /// </summary>
    internal List<FileInfo> RemovedByTool { get; } = new List<FileInfo>();

    internal RemoveResults(DuplicatesEntityBase inDups)
    {
      Dups = inDups;
    }

    /// <summary>
    /// Dups is left unchanged, so the merged results stay attached to this group.
    /// </summary>
    internal void combine(RemoveResults other)
    {
      // Error is replaced by the other result's list, while Removed and Changed are appended.
      // RemovedByTool is appended as well.
      Error.Clear();
      Error.AddRange(other.Error);
      Removed.AddRange(other.Removed);
      Changed.AddRange(other.Changed);
      RemovedByTool.AddRange(other.RemovedByTool);
    }
  }

  internal class RemoveResultsList : List<RemoveResults>
  {
    public RemoveResultsList() { }
    /// <summary>
    /// Copies the element references into a new list; the RemoveResults objects themselves are
    /// shared.
    /// </summary>
    public RemoveResultsList(RemoveResultsList resultList) : base(resultList) { }
    public RemoveResultsList(IEnumerable<RemoveResults> resultList) : base(resultList) { }
  }

  internal class RestorationPoint
  {
    private List<FileInfo> _filesToRestore = new List<FileInfo>();
    internal IReadOnlyList<FileInfo> FilesToRestore { get { return _filesToRestore; } }
    internal DuplicatesStorage OriginDups { get; }
    internal long RemovedSize { get; private set; } = 0;
    /// <summary>
    /// Totals bytes as group size times removed count per result, e.g. Size 1000 with 3 removed
    /// files adds 3000. Only RemovedByTool files go into FilesToRestore, not the Removed list.
    /// </summary>
    internal RestorationPoint(DuplicatesStorage dup, RemoveResultsList removeResults)
    {
      OriginDups = dup.createCopy();
      foreach(var rr in removeResults)
      {
        RemovedSize     += rr.Dups.Size * rr.Removed.Count;
        _filesToRestore.AddRange(rr.RemovedByTool);
      }
    }
  }
}
