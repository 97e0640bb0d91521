/*
 * A search control that stays collapsed until the search button is clicked. Text changes are
 * copied into the SearchKey dependency property and passed on through SearchTextChanged. Showing
 * and closing raise OnSearchbarVisibleChanged. Closing also raises OnClosed and then clears the
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolboxCommon
{
    /// <summary>
    /// Interaction logic for Searchbar.xaml
    /// </summary>
    public partial class Searchbar : UserControl
    {
        public delegate void SearchTextChangedHandler(string key);
        public event SearchTextChangedHandler SearchTextChanged;

        public delegate void SearchbarVisibleHandler(bool isVisible);
        public event SearchbarVisibleHandler OnSearchbarVisibleChanged;

        public delegate void ClosedHandler();
        public event ClosedHandler OnClosed;

        public static readonly DependencyProperty SearchKeyProperty = DependencyProperty.Register("SearchKey", typeof(string), typeof(Searchbar), new UIPropertyMetadata(string.Empty));

        public string SearchKey
        {
            get { return (string)GetValue(SearchKeyProperty); }
            set { SetValue(SearchKeyProperty, value); }
        }

        public static readonly DependencyProperty SearchbarVisibleProperty = DependencyProperty.Register("SearchbarVisible", typeof(bool), typeof(Searchbar), new UIPropertyMetadata(false));

        public bool SearchbarVisible
        {
            // Reads the inner control's actual visibility; the setter changes both the search box
            // and the close button.
            get { return _searchBar.Visibility == Visibility.Visible; }
            set
            {
                this._searchBar.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this._closeButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;                
            }
        }

        public Searchbar()
        {
            InitializeComponent();
            setSearchBarUIParams();
        }

        /// <summary>
        /// Borderless, transparent settings for the inner search box. They are applied at
        /// construction and again each time the bar is shown.
        /// </summary>
        private void setSearchBarUIParams() {
            _searchBar.forceNoBorder = true;
            _searchBar.showWithBorder(false);
            _searchBar.SetTransparentBackground();
        }

        private void _searchButton_Click(object sender, RoutedEventArgs e)
        {
            _searchBar.Focus();
            setSearchBarUIParams();
            // The bar is made visible after focus is requested; the new state is then reported to
            // listeners.
            this.SearchbarVisible = true;
            if (OnSearchbarVisibleChanged != null)
                OnSearchbarVisibleChanged(this.SearchbarVisible);              
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            closeSearchBar();
        }

        public void closeSearchBar()
        {
            this.SearchbarVisible = false;
            if (OnSearchbarVisibleChanged != null)
                OnSearchbarVisibleChanged(this.SearchbarVisible);

            if (OnClosed != null)
                OnClosed();

            this._searchBar.Text = string.Empty;
        }

        public void _searchBar_TextChanged(string obj)
        {
            // SearchKey is updated before SearchTextChanged is raised.
            SearchKey = obj;

            if (SearchTextChanged != null)
                SearchTextChanged(obj);
        }

        /// <summary>
        /// Only moves focus to the inner text box; it does not change visibility.
        /// </summary>
        public void showAndFocusSearchbar() {
            _searchBar._textBox.Focus();
        }

        public void _searchBar_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Appends the typed text and puts the caret at the end. "ab" plus "c" gives "abc" with
            // SelectionStart 3.
            _searchBar._textBox.Text += e.Text;
            _searchBar._textBox.SelectionStart = _searchBar._textBox.Text.Length;
        }
    }
}
