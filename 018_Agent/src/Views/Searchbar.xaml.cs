/*
 * Provides the search box control: it raises TextChanged with the trimmed text on every edit, and
 * it keeps keyboard focus and a visible caret while the user works in it. Clicks, mouse presses
 * and typing all go through forceFocus. closeSearchBar clears the text and hides the caret. The
 * _isClosing flag links the close path and the text-changed handler, so clearing the box does not
 * pull focus back.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Agent.Views
{
    public partial class Searchbar : Grid
    {
        internal event Action<string> TextChanged;

        private bool _isClosing;

        public string Text
        {
            get
            {
                return _searchBar.Text;
            }
            set
            {
                // Setting Text moves the caret to the end, so typing continues after the assigned
                // value.
                _searchBar.Text = value;
                _searchBar.CaretIndex = _searchBar.Text.Length;
            }
        }
        internal bool IsSearchbarActive
        {
            get
            {
                return _searchBar.IsFocused;
            }
            set
            {
            }
        }

        public Searchbar()
        {
            InitializeComponent();
        }

        void searchButtonClick(object sender, RoutedEventArgs e)
        {
            forceFocus();
        }

        internal void showSearchBar()
        {
            forceFocus();
            IsSearchbarActive = true;
        }

        void closeButtonClick(object sender, RoutedEventArgs e)
        {
            closeSearchBar();
        }

        /// <summary>
        /// Pass onHidePanel as true when the panel is being hidden. Focus is then left where it is
        /// rather than moved to the previous element.
        /// </summary>
        internal void closeSearchBar(bool onHidePanel = false)
        {
            IsSearchbarActive = false;
            if (!onHidePanel)
            {
                // unfocus search bar
                _searchBar.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
            // The flag is set around the clear so searchBarTextChanged skips forceFocus, and the
            // closed box does not grab focus again. Subscribers still receive an empty string. The
            // finally block resets the flag even if a subscriber throws.
            _isClosing = true;
            try
            {
                _searchBar.Text = "";
            }
            finally
            {
                _isClosing = false;
            }
            // A transparent caret hides the cursor until forceFocus or onGotFocus restores the
            // theme foreground.
            _searchBar.CaretBrush = Brushes.Transparent;
        }

        internal bool IsSearchBarFocused
        {
            get
            {
                return Keyboard.FocusedElement == _searchBar;
            }
            // Only true has an effect, and only when the box is not already focused. Assigning
            // false is ignored.
            set
            {
                if (value)
                {
                    if (Keyboard.FocusedElement != _searchBar)
                    {
                        forceFocus();
                    }
                }
            }
        }
               
        void searchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            // Subscribers get the trimmed text: "  abc " arrives as "abc", and whitespace alone
            // arrives as "".
            string newText = _searchBar.Text.Trim();
            if (TextChanged != null)
            {
                TextChanged(newText);
            }
            if (!_isClosing)
            {
                forceFocus();
            }
        }

        /// <summary>
        /// Focus is set three ways: on the element, as keyboard focus, and as the logical focus in
        /// the main window's focus scope. The caret colour is restored first.
        /// </summary>
        private void forceFocus()
        {
            _searchBar.CaretBrush = ToolboxCommon.Theme.Current.Foreground;
            _searchBar.Focus();
            Keyboard.Focus(_searchBar);
            FocusManager.SetFocusedElement(App.MainWnd, _searchBar);
        }

        void onGotFocus(object sender, RoutedEventArgs e)
        {
            _searchBar.CaretBrush = ToolboxCommon.Theme.Current.Foreground;
        }

        void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            forceFocus();
        }
    }
}
