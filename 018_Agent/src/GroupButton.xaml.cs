/*
 * Toggle-style group button whose background switches between a normal and a checked brush, and
 * which re-raises its inner toggle's Checked event as its own. Both brushes start from resources
 * looked up in the constructor and can be replaced later, and replacing one repaints the border at
 * once. Text, Image and IsChecked pass straight through to inner elements, and the group the
 * button stands for is held in Group.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Agent
{
    /// <summary>
    /// Логика взаимодействия для GroupButton.xaml
    /// </summary>
    public partial class GroupButton
    {
        /// <summary>
        /// Raised with this control as the sender, not the inner toggle.
        /// </summary>
        public event RoutedEventHandler Checked;
        private Brush _normalBrush;
        private Brush _checkedBrush;

        public GroupButton()
        {
            InitializeComponent();
            _normalBrush = FindResource("GroupButtonNormal") as Brush;
            _checkedBrush = FindResource("GroupButtonChecked") as Brush;
        }

        private void parentBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Repaints before notifying, so subscribers already see a border that matches the new
            // state.
            updateBorder(sender as System.Windows.Controls.Primitives.ToggleButton);
            if (Checked != null)
            {
                Checked(this, e);
            }
        }

        private void updateBorder(System.Windows.Controls.Primitives.ToggleButton btn)
        {
            // A null IsChecked counts as unchecked and gets the normal brush.
            _border.Background = btn.IsChecked.GetValueOrDefault() ? _checkedBrush : _normalBrush;
        }

        public string Text
        {
            set
            {
                _label.Text = value;
            }
            get
            {
                return _label.Text;
            }
        }

        public ImageSource Image
        {
            set
            {
                _image.Source = value;
            }
            get
            {
                return _image.Source;
            }
        }

        internal GroupInfo Group { get; set; }

        public bool IsChecked
        {
            get
            {
                // An indeterminate (null) state reads as false.
                return parentBtn.IsChecked.GetValueOrDefault();
            }
            set
            {
                parentBtn.IsChecked = value;
            }
        }

        public Brush NormalBrush
        {
            get
            {
                return _normalBrush;
            }
            set
            {
                _normalBrush = value;
                updateBorder(parentBtn);
            }
        }

        public Brush CheckedBrush
        {
            get
            {
                return _checkedBrush;
            }
            set
            {
                _checkedBrush = value;
                updateBorder(parentBtn);
            }
        }
        internal bool NewLabelVisible
        {
            get { return _newLabel.Visibility == Visibility.Visible; }
            // Hiding uses Collapsed, so the label takes no layout space.
            set { _newLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
