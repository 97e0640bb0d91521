using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FindDuplicates {
  /// <summary>
  /// Контейнер, обеспечивающий Drag-and-Drop, и пути файлов и папок, которые будут 
  /// проверены на наличие дубликатов. Принятые имена отображаются в списке, 
  /// который можно очистить или кликнуть по элементу списка - вызывается диалог
  /// выбора файла.
  /// </summary>
  public partial class DragDropPanel : UserControl {

    public DragDropPanel()
    {
      InitializeComponent();
      locationsPanel.OnListEmpty += locationsPanelOnListEmpty;
    }

    /// <summary>
    /// Once the last location is removed, the drop target is shown again in place of the empty
    /// list.
    /// </summary>
    private void locationsPanelOnListEmpty()
    {
      locationsPanel.Visibility = Visibility.Collapsed;
      dropPanel.Visibility = Visibility.Visible;
    }

    internal void dropFiles(IDataObject data)
    {
      if (MainWindow.checkDataType(data))
      {
        // Passing true asks for data converted to the file-drop format. A result that is not a
        // string sequence is ignored.
        var files = data.GetData(DataFormats.FileDrop, true) as IEnumerable<string>;
        if (files != null)
          addFiles(files);
      }
    }

    internal void addFiles(IEnumerable<string> files)
    {
      // The drop panel is Hidden here but Collapsed elsewhere, so here it keeps its layout space.
      locationsPanel.Visibility = Visibility.Visible;
      dropPanel.Visibility = Visibility.Hidden;
      locationsPanel.addFiles(files);
    }

    private void dropPanelButtonClick()
    {
      string item = App.chooseItem();
      // A cancelled or empty choice leaves both panels as they are.
      if (!string.IsNullOrEmpty(item))
      {
        dropPanel.Visibility = Visibility.Collapsed;
        locationsPanel.Visibility = Visibility.Visible;
        locationsPanel.addItem(item);
      }
    }

    internal void enableLocationsPanel()
    {
      locationsPanel.Visibility = Visibility.Visible;
      dropPanel.Visibility = Visibility.Collapsed;
    }

    internal void reset()
    {
      dropPanel.Visibility = Visibility.Visible;
      locationsPanel.Visibility = Visibility.Collapsed;
    }
  }
}
