/*
 * A combo box whose template holds a separate button: clicking that button raises ButtonPressed
 * while the drop-down keeps normal ComboBox behaviour, and UseLargeButton enlarges the button's
 * font.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BreakTime
{
    /// <summary>
    /// Interaction logic for SplitButton.xaml
    /// </summary>
    public partial class SplitButton : ComboBox
    {
        public static readonly DependencyProperty UseLargeButtonProp =
            DependencyProperty.Register("UseLargeButton", typeof(bool), typeof(SplitButton), new UIPropertyMetadata(false));

        public bool UseLargeButton
        {
            get { return (bool)GetValue(UseLargeButtonProp); }
            set { SetValue(UseLargeButtonProp, value); }
        }

        public event Action ButtonPressed;

        public SplitButton()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            // The template must contain a Button named contentPresenter; UseLargeButton is read
            // only here, so changing it after the template is applied does not resize the button.
            var btn = (Button)this.GetTemplateChild("contentPresenter");
            btn.Click += Btn_Click;

            if (UseLargeButton)
            {
                btn.FontSize = 18.8;
            }

            base.OnApplyTemplate();
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            ButtonPressed?.Invoke();
        }

        private void splitButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
