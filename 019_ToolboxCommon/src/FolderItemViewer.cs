/*
 * A list-item view made of a horizontal row holding an optional 16x16 icon and a text label. The
 * parameterless constructor builds the layout with the icon hidden. The second constructor fills
 * it in and shows the icon only when one is given. ToString returns the label text, so controls
 * that display items by their string show the label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon
{
    public class FolderItemViewer : UserControl
    {
        public FolderItemViewer()
        {
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            this.Image = new Image();
            this.TextBlock = new TextBlock();
            this.TextBlock.Margin = new Thickness(8, 2, 2, 2);
            this.Image.Width = this.Image.Height = 16d;
            // The icon stays collapsed until an image is supplied. The wider left text margin of 8
            // applies when no icon is shown.
            this.Image.Visibility = Visibility.Collapsed;
            this.TextBlock.VerticalAlignment = VerticalAlignment.Center;

            sp.Children.Add(this.Image);
            sp.Children.Add(this.TextBlock);
            this.Content = sp;
        }

        public FolderItemViewer(ImageSource img, string text) : this()
        {
            this.Image.Source = img;
            this.Text = text;

            // The check is false for null, so without an image the icon stays collapsed and the
            // margin stays 8. The text is set either way.
            if (img is ImageSource)
            {
                this.Image.Visibility = Visibility.Visible;
                this.TextBlock.Margin = new Thickness(4, 2, 2, 2);
            }
        }

        public Image Image { get; private set; }
        public TextBlock TextBlock { get; private set; }

        public string Text
        {
            get { return this.TextBlock.Text; }
            set { this.TextBlock.Text = value; }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
