/*
 * Keeps an observable list of chosen paths bound to the list control and skips paths already
 * present, ignoring case. Clearing the list or removing its last item raises OnListEmpty so the
 * owner can switch views; starting a search hands every path to the main window and then empties
 * the list without raising it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ToolboxCommon;

namespace FindDuplicates {
  /// <summary>
  /// Interaction logic for LocationsPanel.xaml
  /// </summary>
  public partial class LocationsPanel : UserControl {

    internal event Action OnListEmpty;

    private ObservableCollection<LocationItem> _items = new ObservableCollection<LocationItem>();

    public LocationsPanel()
    {
      InitializeComponent();
      _locationsList.ItemsSource = _items;
    }

    private void addButtonClick()
    {
      string path = App.chooseItem();
      if(path != null)
        addItem(path);
    }
    internal void addItem(string path)
    {
      // The match uses the current culture and ignores case, so "C:\Data" after "c:\data" is not
      // added a second time.
      if (_items.FirstOrDefault(x => x.FullPath.Equals(path, StringComparison.CurrentCultureIgnoreCase)) == null)
      {
        LocationItem li = new LocationItem(path);
        _items.Add(li);
        _locationsList.ItemsList.ScrollIntoView(li);
      }
    }
    private void clearClick()
    {
      _items.Clear();
      OnListEmpty?.Invoke();
    }
    internal void addFiles(IEnumerable<string> files)
    {
      foreach (var f in files)
        addItem(f);
    }

    private void searchButtonClick()
    {
      List<string> dirsToCheck = _items.Select(x => x.FullPath).ToList();
      App.MainWnd.startSearch(dirsToCheck);
      // Cleared only after startSearch returns; OnListEmpty is not raised here.
      _items.Clear();
    }

    private void removeButtonClick(object sender, RoutedEventArgs e)
    {
      LocationItem item = (sender as FrameworkElement)?.findParent<ListBoxItem>()?.DataContext as LocationItem;
      // The event fires only when a removal actually succeeded and left the list empty.
      if (item != null && _items.Remove(item) && _items.Count == 0)
        OnListEmpty?.Invoke();
    }
  }
}
