using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>
    /// Password field with a red error border, the password counterpart of AdvancedTextBox.
    /// </summary>
    public class AdvancedPasswordBox : UserControl
    {
        public static readonly DependencyProperty IsErrorMarkVisibleProp = DependencyProperty.Register("IsErrorMarkVisible", typeof(bool), typeof(AdvancedPasswordBox), new PropertyMetadata(false, onIsErrorMarkVisibleChanged));

        public event Action PasswordChanged;
        public readonly PasswordBox txtPasswordbox = new PasswordBox();
        private readonly Border _errorBorder = new Border { BorderBrush = Brushes.Red };

        public AdvancedPasswordBox()
        {
            _errorBorder.Child = txtPasswordbox;
            Content = _errorBorder;
            txtPasswordbox.PasswordChanged += (s, e) =>
            {
                showErrorMark(false);
                PasswordChanged?.Invoke();
            };
        }

        public string Password
        {
            get { return txtPasswordbox.Password; }
            set { txtPasswordbox.Password = value; }
        }

        public double PwdFontSize
        {
            get { return txtPasswordbox.FontSize; }
            set { txtPasswordbox.FontSize = value; }
        }

        public bool IsErrorMarkVisible
        {
            get { return (bool)GetValue(IsErrorMarkVisibleProp); }
            set { showErrorMark(value); }
        }

        private void showErrorMark(bool show)
        {
            _errorBorder.BorderThickness = new Thickness(show ? 2 : 0);
            if (IsErrorMarkVisible != show)
                SetValue(IsErrorMarkVisibleProp, show);
        }

        private static void onIsErrorMarkVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AdvancedPasswordBox)d).showErrorMark((bool)e.NewValue);
        }
    }
}
