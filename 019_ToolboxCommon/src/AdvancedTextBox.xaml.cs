/*
 * A WPF user control that wraps an inner text box with a watermark box, an error border and an
 * optional numeric cap. Each edit of the inner text goes through textBoxTextChanged. That handler
 * shows the watermark only while the text is empty and clears the error mark unless forceNoBorder
 * is set. It then raises TextChanged with the new text and clamps the value when MaxValue is set.
 * Colours and theme settings are read from UseWhiteTheme in the Loaded handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ToolboxCommon
{
    /// <summary>
    /// Interaction logic for AdvancedTextBox.xaml
    /// </summary>
    public partial class AdvancedTextBox : UserControl
    {
        /************ public static properties ************/
        public static readonly DependencyProperty TextProp = DependencyProperty.Register("Text", typeof(string), typeof(AdvancedTextBox));
        public static readonly DependencyProperty WatermarkProp = DependencyProperty.Register("WatermarkText", typeof(string), typeof(AdvancedTextBox));
        public static readonly DependencyProperty IsErrorMarkVisibleProp = DependencyProperty.Register("IsErrorMarkVisible", typeof(bool), typeof(AdvancedTextBox), new PropertyMetadata(false, onIsErrorMarkVisibleChanged));
        public static readonly DependencyProperty MaxLengthProp = DependencyProperty.Register("MaxLength", typeof(int), typeof(AdvancedTextBox));
        /// <summary>
        /// A default of -1 means no cap, and textBoxTextChanged skips the check for that value.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(long), typeof(AdvancedTextBox), new UIPropertyMetadata(-1L));
        public static readonly DependencyProperty UseWhiteThemeProp = DependencyProperty.Register("UseWhiteTheme", typeof(bool), typeof(AdvancedTextBox), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsReadOnlyProp = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AdvancedTextBox), new UIPropertyMetadata(false));


        /************ public members ************/
        public event Action<string> TextChanged;
        /// <summary>
        /// When true, edits leave the error mark as it is, and Loaded leaves the error border
        /// background unset.
        /// </summary>
        public bool forceNoBorder;

        public AdvancedTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the inner text box directly rather than the registered TextProp.
        /// </summary>
        public string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        public string WatermarkText
        {
            get { return GetValue(WatermarkProp) as string; }
            set { SetValue(WatermarkProp, value); }
        }

        public bool IsErrorMarkVisible
        {
            get { return (bool)GetValue(IsErrorMarkVisibleProp); }
            // The setter goes through showErrorMark so the borders change together with the stored
            // value.
            set { showErrorMark(value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(TextBox.MaxLengthProperty); }
            set { SetValue(TextBox.MaxLengthProperty, value); }
        }

        public long MaxValue
        {
            get { return (long)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public bool UseWhiteTheme
        {
            get { return (bool)GetValue(UseWhiteThemeProp); }
            set { SetValue(UseWhiteThemeProp, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProp); }
            set { SetValue(IsReadOnlyProp, value); }
        }


        /************ event handlers ************/
        private void textBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null or empty text shows the watermark; any text collapses it so it does not overlay
            // typed input.
            var isWatermarkVisible = string.IsNullOrEmpty(_textBox.Text);
            _watermark.Visibility = isWatermarkVisible ? Visibility.Visible : Visibility.Collapsed;

            if (!forceNoBorder)
            {
                showErrorMark(false);
            }

            if (TextChanged != null)
            {
                TextChanged(_textBox.Text);
            }

            // Clamping runs after subscribers have already seen the unclamped text.
            if (MaxValue != -1)
                CheckIfMaxValueReached();
        }

        private void showErrorMark(bool show)
        {
            _errorBorder.Background = Brushes.Transparent;
            // The two borders swap: with the mark shown the error border gets thickness 2 and the
            // inner box 0, and hiding reverses this.
            _errorBorder.BorderThickness = new Thickness(show ? 2 : 0);
            _textBox.BorderThickness = new Thickness(show ? 0 : 2);
            // Only a change is stored, so a call from the change callback keeps a binding on the property.
            if (IsErrorMarkVisible != show)
                SetValue(IsErrorMarkVisibleProp, show);
        }

        /// <summary>
        /// Runs on changes made by bindings or SetValue. showErrorMark then finds the value already
        /// equal and does not store it again.
        /// </summary>
        private static void onIsErrorMarkVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AdvancedTextBox)d).showErrorMark((bool)e.NewValue);
        }



        /// <summary>
        /// Sets both boxes to thickness 2 or 0. A later showErrorMark call overwrites the inner box
        /// thickness.
        /// </summary>
        public void showWithBorder(bool show)
        {
            _watermark.BorderThickness = new Thickness(show ? 2 : 0);
            _textBox.BorderThickness = new Thickness(show ? 2 : 0);
        }
        
        public void SetTransparentBackground()
        {
            _watermark.Background = _textBox.Background = Brushes.Transparent;
        }

        private void textbox_Loaded(object sender, RoutedEventArgs e)
        {
            if (!forceNoBorder)
            {
                // The white theme gets a solid white background, and the dark theme gets white at
                // 20% opacity.
                _errorBorder.Background = UseWhiteTheme
                    ? Brushes.White
                    : new SolidColorBrush { Color = System.Windows.Media.Colors.White, Opacity = 0.2 };
            }

            _watermark.Foreground = _textBox.Foreground = UseWhiteTheme ? Brushes.Black : Brushes.White;
            _watermark.CaretBrush = _textBox.CaretBrush = UseWhiteTheme ? Brushes.Black : Brushes.White;

            // Maps the flag to a Light or Dark kind and applies the helper's settings to both
            // boxes.
            var theTheme = UseWhiteTheme ? Theme.Kinds.Light : Theme.Kinds.Dark;
            var themeUI = new ThemeUIKitHelper(theTheme);
            themeUI.SetTextBoxProperties(_watermark);
            themeUI.SetTextBoxProperties(_textBox);
        }

        /// <summary>
        /// allows paste to be on the max value.
        /// </summary>
        private void CheckIfMaxValueReached()
        {
            long number;
            // If parsing fails, number is left at 0, so non-numeric or out-of-range text such as
            // "abc" is never clamped.
            long.TryParse(_textBox.Text, out number);

            if (number == -1) return;
            // With MaxValue 100, typing "250" replaces the text with "100". That assignment
            // re-enters textBoxTextChanged, where 100 is not greater than 100, so the loop stops.
            if (number > MaxValue)
                _textBox.Text = MaxValue.ToString();
        }
    }

}
