/*
 * A small owned window that shows a header and a percentage while a language pack downloads or
 * text is recognized. Its cancel button raises OnCancelled before closing and leaves the actual
 * stopping to whoever listens. Any unhandled left click drags the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;

namespace RecognizeText
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public static readonly DependencyProperty DownloadHeaderProperty = DependencyProperty.Register("DownloadHeader", typeof(string), typeof(ProgressWindow), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("Percent", typeof(int), typeof(ProgressWindow), new UIPropertyMetadata(0));

        public event Action OnCancelled;

        public string DownloadHeader
        {
            get { return (string)GetValue(DownloadHeaderProperty); }
            set { SetValue(DownloadHeaderProperty, value); }
        }

        public int Percent
        {
            get { return (int)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        public ProgressWindow()
        {
            InitializeComponent();
            // Owning the window to App.MainWnd keeps it in front of the main window and closes it
            // along with it.
            Owner = App.MainWnd;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnCancelled?.Invoke();
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Writes each value twice, into the dependency property and directly into txtHeader and
        /// progressBar, so the controls show it whether or not they are bound.
        /// </summary>
        public void UpdateProgress(int progress, string header)
        {
            Percent = progress;
            DownloadHeader = header;
            txtHeader.Text = header;
            progressBar.Value = progress;
        }

        private void _this_SourceInitialized(object sender, EventArgs e)
        {
            WindowTweaks.enableWindowBlur(this);
        }
    }
}
