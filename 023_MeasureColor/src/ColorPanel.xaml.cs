using System;
using System.Windows;
using System.Windows.Controls;

namespace MeasureColor
{
    /// <summary>
    /// The last picked colour, its text in the chosen format, and the Pick and Copy buttons.
    /// </summary>
    public partial class ColorPanel : UserControl
    {
        public event Action PickClicked;

        public ColorPanel()
        {
            InitializeComponent();
            App.Prefs.SettingChanged += (p, e) => updateText();
            updateText();
        }

        private void updateText()
        {
            txtColor.Text = ColorEngine.colorTransformer(App.Prefs.ChosenColor, App.Prefs.Format);
        }

        private void pickClick(object sender, RoutedEventArgs e)
        {
            PickClicked?.Invoke();
        }

        private void copyClick(object sender, RoutedEventArgs e)
        {
            ColorEngine.copyToClipboard(txtColor.Text);
        }
    }
}
