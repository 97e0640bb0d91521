/*
 * Defines the window's title bar, which holds a title, back, settings, profile and feedback
 * buttons. Boolean properties show or hide each button. The back button can be renamed or
 * disabled. Feedback and back clicks go out through events. When nothing handles BackClick, the
 * back button falls back to ViewsManager.switchBack. The settings and profile buttons open the
 * main window's popup menu and the profile context menu directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Agent.Views
{
    public partial class Titlebar : Border
    {
        public event Action FeedbackClick;
        public event Action BackClick;

        public Titlebar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter returns null when the title content is not a string.
        /// </summary>
        public string Text
        {
            get
            {
                return _title.Content as string;
            }
            set
            {
                _title.Content = value;
            }
        }

        /// <summary>
        /// Hiding sets Collapsed, not Hidden, so a hidden button gives up its layout space. The
        /// profile, back and feedback visibility properties below follow the same rule.
        /// </summary>
        public bool IsSettingsButtonVisible
        {
            get
            {
                return _optionButton.Visibility == Visibility.Visible;
            }
            set
            {
                _optionButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsProfileButtonVisible
        {
            get
            {
                return _profileButton.Visibility == Visibility.Visible;
            }
            set
            {
                _profileButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsBackButtonVisible
        {
            get
            {
                return _backButton.Visibility == Visibility.Visible;
            }
            set
            {
                _backButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsBackButtonEnabled
        {
            get
            {
                return _backButton.IsEnabled;
            }
            set
            {
                _backButton.IsEnabled = value;
            }
        }

        public bool IsFeedbackButtonVisible
        {
            get
            {
                return _sendFeedbackButton.Visibility == Visibility.Visible;
            }
            set
            {
                _sendFeedbackButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string BackButtonContent
        {
            get
            {
                return _backButton.Content as string;
            }
            set
            {
                _backButton.Content = value;
            }
        }

        /// <summary>
        /// With no subscriber, the click does nothing.
        /// </summary>
        void sendFeedbackButtonClick(object sender, RoutedEventArgs e)
        {
            if (null != FeedbackClick)
            {
                FeedbackClick();
            }
        }

        /// <summary>
        /// A BackClick subscriber replaces the default navigation entirely.
        /// ViewsManager.switchBack(false) runs only when no handler is attached.
        /// </summary>
        void backButtonClick(object sender, RoutedEventArgs e)
        {
            if (null == BackClick)
            {
                ViewsManager.switchBack(false);
            }
            else
            {
                BackClick();
            }
        }

        void optionButtonClick(object sender, RoutedEventArgs e)
        {
            App.MainWnd.showPopupMenu();
        }

        /// <summary>
        /// Opens the context menu attached to the profile button in the markup.
        /// </summary>
        void profileButtonClick(object sender, RoutedEventArgs e)
        {
            _profileButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// This mouse-button overload and the routed-click handler above both open the same popup
        /// menu.
        /// </summary>
        void optionButtonClick(object sender, MouseButtonEventArgs e)
        {
            App.MainWnd.showPopupMenu();
        }
    }
}
