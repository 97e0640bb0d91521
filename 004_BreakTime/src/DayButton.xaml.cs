/*
 * Provides a toggle button for one day of the week that binds its own Day label, DayId and corner
 * thickness, and reports a click by passing itself to OnDaySelected. Setting DataContext to _this
 * lets the button's XAML bind directly to these properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BreakTime {
    /// <summary>
    /// Interaction logic for DayButton.xaml
    /// </summary>
    public partial class DayButton : ToggleButton {
        public static readonly DependencyProperty DayProp = DependencyProperty.Register("Day", typeof(string), typeof(DayButton), new UIPropertyMetadata(null));
        public string Day {
            get { return (string)GetValue(DayProp); }
            set { SetValue(DayProp, value); }
        }
        /// <summary>
        /// DayId defaults to Sunday, so a button whose DayId is never set identifies as Sunday.
        /// </summary>
        public static readonly DependencyProperty DayIdProp = DependencyProperty.Register("DayId", typeof(DayOfWeek), typeof(DayButton), new UIPropertyMetadata(DayOfWeek.Sunday));
        public DayOfWeek DayId {
            get { return (DayOfWeek)GetValue(DayIdProp); }
            set { SetValue(DayIdProp, value); }
        }
        
        public static readonly DependencyProperty ButtonCornerBorderProp = DependencyProperty.Register("ButtonCornerBorder", typeof(Thickness), typeof(DayButton), new UIPropertyMetadata(new Thickness(0)));
        public Thickness ButtonCornerBorder {
            get { return (Thickness)GetValue(ButtonCornerBorderProp); }
            set { SetValue(ButtonCornerBorderProp, value); }
        }

        public event Action<DayButton> OnDaySelected;
        
        public DayButton() {
            InitializeComponent();
            DataContext = _this;
        }
        private void _this_Click(object sender, RoutedEventArgs e) {
            // Subscribers receive the clicked button and can read its DayId and its
            // already-toggled IsChecked.
            OnDaySelected(this);
        }
    }
}
