using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ResizeImages.UserControls
{
    /// <summary>
    /// One row of the image list: the file's icon and name, and the button that removes it.
    /// </summary>
    public partial class SingleImageItem : UserControl
    {
        /// <summary>
        /// Raised by the remove button, with the button as sender.
        /// </summary>
        public event Action<object> OnImageClosed;

        public string ItemPath { get; set; }

        public SingleImageItem(string path, ImageSource icon)
        {
            InitializeComponent();
            ItemPath = path;
            fileIcon.Source = icon;
            fileName.Text = Path.GetFileName(path);
            ToolTip = path;
        }

        private void removeFileBtn_Click(object sender, RoutedEventArgs e)
        {
            OnImageClosed?.Invoke(sender);
        }
    }
}
