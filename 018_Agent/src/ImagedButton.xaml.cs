/*
 * User control for a tool entry: an image, a label, an optional circle, a "new" label and a
 * delimiter, plus a preferences button that fades in on hover. Clicks on the inner button are
 * raised again as this control's own Click, and the preferences button opens the tool's
 * preferences in the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace Agent
{
	/// <summary>
	/// Interaction logic for ImagedButton.xaml
	/// </summary>
	public partial class ImagedButton : UserControl
	{
        /// <summary>
        /// The preferences button fades in over 100 ms.
        /// </summary>
        private Duration _prefsButtonAppearDuration = new Duration(TimeSpan.FromMilliseconds(100));

        public event RoutedEventHandler Click;

        public ImagedButton()
		{
			this.InitializeComponent();
        }

        private void ImagedButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden rather than collapsed, so the button keeps its layout space and nothing moves
            // when it shows.
            _prefsButton.Visibility = Visibility.Hidden;
        }

        private void ImagedButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // No preferences button appears without a Tool or when the tool sets hidePrefsMenu.
            if (Tool != null && !Tool.hidePrefsMenu)
            {
                _prefsButton.Visibility = Visibility.Visible;

                // Fades from 0 to 0.5, the resting half-visible state; hovering the button itself
                // raises it to 1.
                DoubleAnimation opacityAnimation = new DoubleAnimation(0, 0.5, _prefsButtonAppearDuration);
                _prefsButton.BeginAnimation(Button.OpacityProperty, opacityAnimation);
            }
        }

        internal Thickness LabelMargin
        {
            get { return _label.Margin; }
            set { _label.Margin = value; }
        }

        internal ImageSource Image
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        internal string LabelText
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        internal bool CircleVisible
        {
            get { return _ellipse.Visibility == Visibility.Visible; }
            // Collapsed removes the circle from layout instead of leaving an empty gap.
            set { _ellipse.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        internal bool NewLabelVisible
        {
            get { return _newLabel.Visibility == Visibility.Visible; }
            set { _newLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        internal ToolInfo Tool { get; set; }

        internal bool IsDelimeterVisible
        {
            get { return _delimeter.Visibility == Visibility.Visible; }
            set { _delimeter.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void parentBtn_Click(object sender, RoutedEventArgs e)
        {
            // Raised with this control as sender, so handlers get the ImagedButton and not the
            // inner button.
            if (Click != null)
                Click(this, e);
        }

        public Brush EllipseBrush
        {
            get { return _ellipse.Fill; }
            // Fill and stroke share one brush, giving a single-colour circle.
            set { _ellipse.Fill = _ellipse.Stroke = value; }
        }

        private void prefsButtonClick(object sender, RoutedEventArgs e)
        {
            App.MainWnd.showToolPreferences(this);
        }

        private void prefsButtonMouseEnter(object sender, MouseEventArgs e)
        {
            // The running animation has to be removed first because its held value would override
            // the local Opacity set next.
            _prefsButton.BeginAnimation(Button.OpacityProperty, null);
            _prefsButton.Opacity = 1;
        }

        private void prefsButtonMouseLeave(object sender, MouseEventArgs e)
        {
            _prefsButton.BeginAnimation(Button.OpacityProperty, null);
            _prefsButton.Opacity = 0.5;
        }
    }
}
