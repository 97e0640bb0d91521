/*
 * Popup offering list and grid layouts for the library; each button closes the popup first, then
 * switches LibraryView.Instance to the chosen layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Agent {
    /// <summary>
    /// Interaction logic for ListGridSelectorPopup.xaml
    /// </summary>
    public partial class ListGridSelectorPopup : Popup
    {
        public                      ListGridSelectorPopup()
        {
            InitializeComponent();
        }
        private void                listViewButtonClick(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            Views.LibraryView.Instance.showLibraryListView();
        }

        private void                gridViewButtonClick(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            Views.LibraryView.Instance.showLibraryGridView();
        }
    }
}
