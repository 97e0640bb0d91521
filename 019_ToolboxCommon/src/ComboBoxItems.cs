/*
 * Combo box items whose content is a horizontal panel holding an optional 16-pixel icon followed
 * by a text label. The plain item draws white text. The folder variant switches to black text
 * after the base constructor has built the icon and label.
 */
namespace ToolboxCommon
{
    using System.Windows.Controls;
    using System.Windows.Media;

    public class ImagedComboBoxItem : ComboBoxItem
    {
        public Image Image { get; private set; }
        public TextBlock TextBlock { get; private set; }
        public string Text { get => TextBlock.Text; set => TextBlock.Text = value; }
        public ImagedComboBoxItem()
        {
            var stackPanel = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal};

            Image = new Image();
            TextBlock = new TextBlock();

            Image.Margin = new System.Windows.Thickness(6, 0, 0, 0);
            Image.Width = Image.Height = 16;
            // The icon stays hidden unless an image is given through the two-argument constructor.
            Image.Visibility = System.Windows.Visibility.Collapsed;

            TextBlock.Margin = new System.Windows.Thickness(6, 2, 2, 2);
            TextBlock.Foreground = Brushes.White;
            TextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            stackPanel.Children.Add(Image);
            stackPanel.Children.Add(TextBlock);

            base.Content = stackPanel;
        }

        public ImagedComboBoxItem(ImageSource img, string text) : this()
        {
            Image.Source = img;
            Text = text;
            // A null image keeps the icon collapsed and widens the left text margin from 4 to 8,
            // taking up the space the missing icon would have used.
            Image.Visibility = img is null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            TextBlock.Margin = new System.Windows.Thickness(img is null ? 8 : 4, 2, 2, 2);
        }

        /// <summary>
        /// The item's string form is its label text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    public class FoldersComboBoxItem : ImagedComboBoxItem
    {
        public FoldersComboBoxItem() : base() { }

        public FoldersComboBoxItem(ImageSource img, string text) : base(img, text)
        {
            // This runs after the base constructors, so it replaces the white foreground set
            // there.
            TextBlock.Foreground = Brushes.Black;
        }
    }
}
