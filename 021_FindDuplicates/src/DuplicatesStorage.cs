using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ToolboxCommon;

namespace FindDuplicates
  {
  /// <summary>
  /// Class holds all DuplicatesEntity objects
  /// </summary>
  public class DuplicatesStorage : DuplicatesStorageBase, INotifyPropertyChanged
    {
    /// <summary>Selected row
    /// </summary>
    private DuplicatesEntity _selection;

    /// <summary>Currently selected files count
    /// </summary>
    private int _selectedCount;

    /// <summary>Currently selected files size
    /// </summary>
    private long _selectedSize;

    /// <summary>Event fires when properties value changes
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Class constructor by already collected entities (file names can be not sorted)
    /// </summary>
    /// <param name="items">List of entities</param>
    internal DuplicatesStorage(List<DuplicatesEntity> items) : base(items)
      {
      calculateSums();
      }


    /// <summary>
    /// Sums are not computed here, so SelectedCount and SelectedSize start at zero for this
    /// constructor.
    /// </summary>
    internal DuplicatesStorage(List<DuplicatesEntityBase> items) : base(items)
      {
      }

    /// <summary>Gets or sets the selected row instance
    /// </summary>
    public DuplicatesEntity SelectedItem
      {
      get { return _selection; }
      set { applySelection(value); }
      }

    /// <summary>Gets currently total count of selected items in all collection
    /// </summary>
    public int SelectedCount { get { return _selectedCount; } }

    /// <summary>Gets currently total size of selected items in all collection
    /// </summary>
    public long SelectedSize { get { return _selectedSize; } }

    /// <summary>Apply selection
    /// </summary>
    /// <param name="value">The selected item instance</param>
    private void applySelection(DuplicatesEntity value)
      {
      // Repeated assignment of the same item raises no event.
      if (_selection == value)
        return;
      // Items not in the collection are ignored, while null clears the selection.
      if (value != null && !_items.Contains(value))
        return;
      _selection = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItem)));
      }


    /// <summary>Add a single file entity to the collection
    /// </summary>
    /// <param name="entity">The file entity</param>
    protected override void addEntity(DuplicatesEntity entity)
      {
      base.addEntity(entity);
      // Subscribing keeps the running totals in step with each entity's selection changes.
      entity.PropertyChanged += onEntityPropertyChanged;
      }

    internal bool removeEntity(DuplicatesEntity entity)
      {
      return _items.Remove(entity);
      }

    internal bool removeEntityById(int id)
      {
      var entity = _items.FirstOrDefault(x => x.Id == id);
      return entity != null && _items.Remove(entity);
      }
    /// <summary>Catch selected count change
    /// </summary>
    /// <param name="sender">The sender instance</param>
    /// <param name="e">The event args</param>
    private void onEntityPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      if (e.PropertyName == nameof(DuplicatesEntity.SelectedCount))
        itemSelectedCountChanged(sender as DuplicatesEntity);
      }

    /// <summary>Calculates summary values
    /// </summary>
    private void calculateSums()
      {
      _selectedCount = 0;
      _selectedSize = 0;
      foreach (var entity in _items)
        {
        _selectedCount += entity.SelectedCount;
        // Size counts once per selected file, e.g. 2 selected copies of 500 bytes add 1000.
        _selectedSize += entity.Size * entity.SelectedCount;
        }
      }

    /// <summary>Reflect change on selected count in item
    /// </summary>
    /// <param name="item">The item instance</param>
    private void itemSelectedCountChanged(DuplicatesEntity item)
      {
      // The delta from the previous count lets totals update without a full rescan, e.g. going
      // from 1 to 3 selected files of 1000 bytes adds 2 and 2000.
      int delta = item.SelectedCount - item.PrevSelected;
      _selectedCount += delta;
      _selectedSize += item.Size * delta;
      if (PropertyChanged != null)
        {
        PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedSize)));
        PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedCount)));
        }
      }

    /// <summary>Mass changes selection in file names criteria
    /// </summary>
    /// <param name="criterion">The criterion</param>
    /// <param name="suppressEvents">Flag indicating that individual change events should be suppressed</param>
    internal void selectFiles(SelectionCriteria criterion, bool suppressEvents = true)
      {
      foreach (var entity in _items)
        entity.selectFiles(criterion, suppressEvents);
      // With events suppressed the handler never ran, so the totals are rebuilt from scratch.
      // Otherwise they were already updated per entity.
      if(suppressEvents)
        {
        _selectedCount = 0;
        _selectedSize = 0;
        foreach (var entity in _items)
          {
          _selectedCount += entity.SelectedCount;
          _selectedSize += entity.SelectedCount * entity.Size;
          }
        if (PropertyChanged != null)
          {
          PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedSize)));
          PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedCount)));
          }
        }
      }

    /// <summary>Creates the shallow deep copy of this instance
    /// </summary>
    /// <returns><see cref="DuplicatesStorage"/></returns>
    internal DuplicatesStorage createCopy()
      {
      var res = Utils.createClone( this );
      // A new list keeps the entities added below out of the original's collection.
      res._items = new List<DuplicatesEntity>(Items.Count);
      foreach(var item in Items)
        {
        var newItem = item.createCopy();
        // Going through addEntity subscribes the copy's handler to each new entity.
        res.addEntity(newItem);
        // The selection must point at the copy's entity and be set after it is added, because
        // applySelection ignores items not in the collection.
        if (SelectedItem == item)
          res.SelectedItem = newItem;
        }
      return res;
      }

    /// <summary>Aplly removal resuts to the storage
    /// </summary>
    /// <param name="resList">The results</param>
    /// <returns><see cref="RestorationPoint"/></returns>
    internal RestorationPoint applyRemoveResults( RemoveResultsList resList )
      {
      // The restoration point is taken before any files are removed.
      var res = new RestorationPoint( this, resList );
      foreach(var remRes in resList )
        {
        var entity = remRes.Dups as DuplicatesEntity;
        foreach (var file in remRes.Removed)
          entity.removeFile(file.Filename);
        foreach (var file in remRes.Changed)
          entity.removeFile(file.Filename);
        // A group with no files left, or only one unselected file, is dropped. When removal by
        // reference fails, removal by Id is tried.
        if (entity.Files.Count == 0 || ( entity.Files.Count == 1 && !entity.Files[0].IsSelected ))
          if(!removeEntity(entity))
            removeEntityById(entity.Id);
        }
      return res;
      }
    }
  }
