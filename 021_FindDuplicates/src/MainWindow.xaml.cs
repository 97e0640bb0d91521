/*
 * Hosts the tool's main window. One grid holds the drop panel, the before-search panel, the
 * results view and the final panel, and State decides which of them are visible. Drops are
 * accepted only before a search and while the drop panel is enabled. startSearch disables the drop
 * panel and hands the locations to the search panel. Closing asks for confirmation while the
 * results view is busy, then stops the results view and the shared listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ToolboxCommon;

namespace FindDuplicates
{
    /// <summary>
    /// Main window. Its main panel holds the locations (left) and the search progress (right)
    /// before a search, then the results, then the final screen; State tells which is shown.
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        /// <summary>
        /// BeforeSearch clears the drop panel and BeforeSearchWithLocations keeps what was dropped;
        /// RemoveResult and FinalResults both show the final panel.
        /// </summary>
        internal enum States { BeforeSearch, BeforeSearchWithLocations, SearchResults, RemoveResult, FinalResults }

        /// <summary>
        /// getPanel maps SearchResults to the results view and any other value to the final panel.
        /// </summary>
        internal enum Panels { DuplicatesFoundLabel, SearchResults }

        private States _state;
        private BeforeSearchPanel _searchPanel;
        private FinalResults _finalPanel;

        internal DragDropPanel DropPanel { get; private set; }

        internal SearchResultsView ResultPanel { get; private set; }

        internal UIElement TopPanel => _topPanel;

        public MainWindow() : base(PanelTypes.Drop)
        {
            InitializeComponent();
            // The setter dereferences DropPanel and the other panels, so preparePanels must have
            // created them before this line runs.
            State = States.BeforeSearch;
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            DropPanel = new DragDropPanel();
            _searchPanel = new BeforeSearchPanel();
            ResultPanel = new SearchResultsView();
            _finalPanel = new FinalResults();
            // The four panels overlap in one grid of two equal columns. The drop panel takes
            // column 0, the search panel takes column 1, and the results and final panels span
            // both columns; only visibility separates them.
            var main = new Grid { Height = 480 };
            main.ColumnDefinitions.Add(new ColumnDefinition());
            main.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(_searchPanel, 1);
            Grid.SetColumnSpan(ResultPanel, 2);
            Grid.SetColumnSpan(_finalPanel, 2);
            foreach (var panel in new UIElement[] { DropPanel, _searchPanel, ResultPanel, _finalPanel })
                main.Children.Add(panel);
            panels.add(PanelTypes.Drop, main);
            panels.add(PanelTypes.About, new AboutPanel());
        }

        internal States State
        {
            get { return _state; }
            set
            {
                _state = value;
                // For BeforeSearchWithLocations, the drop and search panels are visible, the
                // results and final panels are collapsed, and the drop panel keeps its files
                // because only BeforeSearch resets it.
                bool beforeSearch = value == States.BeforeSearch || value == States.BeforeSearchWithLocations;
                if (value == States.BeforeSearch)
                    DropPanel.reset();
                // Every state change re-enables the drop panel, which undoes the disabling done by
                // startSearch.
                DropPanel.IsEnabled = true;
                DropPanel.Visibility = _searchPanel.Visibility = beforeSearch ? Visibility.Visible : Visibility.Collapsed;
                ResultPanel.Visibility = value == States.SearchResults ? Visibility.Visible : Visibility.Collapsed;
                _finalPanel.Visibility = value == States.RemoveResult || value == States.FinalResults ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        internal T getPanel<T>(Panels id) where T : class
        {
            // Because of the as cast, asking for a T that the chosen panel is not gives null
            // instead of throwing.
            return (id == Panels.SearchResults ? (UIElement)ResultPanel : _finalPanel) as T;
        }

        internal T getPanel<T>(States id) where T : class
        {
            switch (id)
            {
                case States.SearchResults: return ResultPanel as T;
                case States.RemoveResult:
                case States.FinalResults: return _finalPanel as T;
                // The default branch covers both before-search states.
                default: return DropPanel as T;
            }
        }

        /// <summary>
        /// The locations are handed to the search; they can't change until it ends.
        /// </summary>
        internal void startSearch(List<string> locations)
        {
            // With the drop panel disabled, acceptsDrop is false, so drag-over shows no effect and
            // onDrop returns early.
            DropPanel.IsEnabled = false;
            _searchPanel.Locations = locations;
            _searchPanel.startSearch();
        }

        internal static bool checkDataType(IDataObject data)
        {
            return data.GetDataPresent(DataFormats.FileDrop);
        }

        private bool acceptsDrop => DropPanel.IsEnabled && (State == States.BeforeSearch || State == States.BeforeSearchWithLocations);

        private void onDragOver(object sender, DragEventArgs e)
        {
            e.Effects = acceptsDrop && checkDataType(e.Data) ? DragDropEffects.Link : DragDropEffects.None;
            e.Handled = true;
        }

        private void onDrop(object sender, DragEventArgs e)
        {
            if (!acceptsDrop || !checkDataType(e.Data))
                return;
            // A drop can arrive while another panel type is shown, so the drop panel type is
            // selected before the files are added.
            showPanel(PanelTypes.Drop);
            DropPanel.dropFiles(e.Data);
            State = States.BeforeSearchWithLocations;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_TRAY = 2;
        /// <summary>
        /// With FLASHW_TRAY the taskbar button flashes; FLASHW_TIMERNOFG keeps it flashing until
        /// the window comes to the foreground.
        /// </summary>
        private const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes the taskbar button until the window comes to the front; nothing when it is there.
        /// </summary>
        internal void flashInTaskBar()
        {
            if (IsActive)
                return;
            var info = new FLASHWINFO { hwnd = new WindowInteropHelper(this).Handle, dwFlags = FLASHW_TRAY | FLASHW_TIMERNOFG };
            // cbSize must hold the marshalled size of the struct. It is set after the initializer
            // because Marshal.SizeOf takes the instance; uCount and dwTimeout stay zero.
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }

        /// <summary>
        /// A running removal or check is stopped only when the user confirms; a search is stopped.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // If the user declines, the close is cancelled and nothing is stopped.
            if (ResultPanel.IsInProcess && !TerminateConfirm.show())
            {
                e.Cancel = true;
                return;
            }
            // Both stops run even when nothing is running. Listener.terminate sets the stop flag
            // and joins the worker thread, so the window closes only after a running search
            // returns.
            ResultPanel.terminate();
            App.Listener.terminate();
            base.OnClosing(e);
        }
    }
}
