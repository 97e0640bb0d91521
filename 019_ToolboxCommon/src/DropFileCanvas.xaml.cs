/*
 * User control for a drop area: a dashed rectangle whose stroke offset can be animated, an arrow
 * that swaps with an action button while the pointer is over the drop grid, and text taken from
 * four dependency properties. Hosts start the dash animation with startDragAnimation and end it
 * with stopDragAnimation. They subscribe to ButtonClick to hear about the button, and call
 * EnableDisableDropGridUI to collapse or restore the grid and its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ToolboxCommon
{
    /// <summary>
    /// Логика взаимодействия для DropFileCanvas.xaml
    /// </summary>
    public partial class DropFileCanvas : UserControl
    {
        #region Properties

        /// <summary>
        /// CanvasDescription, CanvasAction and ExtraLine all default to an empty string.
        /// </summary>
        public static readonly DependencyProperty CanvasDescriptionProperty = DependencyProperty.Register( "CanvasDescription", typeof( string ), typeof( DropFileCanvas ), new UIPropertyMetadata( string.Empty ) );
        public string CanvasDescription
        {
            get { return (string)GetValue( CanvasDescriptionProperty ); }
            set { SetValue( CanvasDescriptionProperty, value ); }
        }

        public static readonly DependencyProperty CanvasActionProperty = DependencyProperty.Register( "CanvasAction", typeof( string ), typeof( DropFileCanvas ), new UIPropertyMetadata( string.Empty ) );
        public String CanvasAction
        {
            get { return (String)GetValue( CanvasActionProperty ); }
            set { SetValue( CanvasActionProperty, value ); }
        }

        /// <summary>
        /// Registered without property metadata, so its default is default(Visibility), which is
        /// Visible; bindings and styles refer to it by the registered name ShowExtraLine, not by
        /// the field name.
        /// </summary>
        public static readonly DependencyProperty ShowExtraLineProp = DependencyProperty.Register("ShowExtraLine", typeof(Visibility), typeof(DropFileCanvas));
        public Visibility ShowExtraLine
        {
            get { return (Visibility)GetValue(ShowExtraLineProp); }
            set { SetValue(ShowExtraLineProp, value); }
        }

        public static readonly DependencyProperty ExtraLineProperty = DependencyProperty.Register( "ExtraLine", typeof( string ), typeof( DropFileCanvas ), new UIPropertyMetadata( string.Empty ) );
        public string ExtraLine
        {
            get { return (string)GetValue( ExtraLineProperty ); }
            set { SetValue( ExtraLineProperty, value ); }
        }
        #endregion

        /// <summary>
        /// Raised with no arguments from btnAction_Click; because of the null-conditional invoke, a
        /// click with no subscribers does nothing.
        /// </summary>
        public event Action ButtonClick;

        public DropFileCanvas()
        {
            InitializeComponent();
            // The hover handlers are attached after InitializeComponent because DropGrid is
            // assigned only once the XAML has been loaded.
            DropGrid.MouseEnter += DropGrid_MouseEnter;
            DropGrid.MouseLeave += DropGrid_MouseLeave;
        }

        public void startDragAnimation()
        {
            // The animation starts from the current offset, so a restart continues from the
            // dashes' present position. Over 10 seconds the offset falls by 360 (for example, 0 to
            // -360), and RepeatBehavior.Forever repeats that cycle until another animation
            // replaces it.
            double offset = dropingRect.StrokeDashOffset;
            DoubleAnimation d = new DoubleAnimation(offset, offset - 360,
                new Duration(TimeSpan.FromMilliseconds(10000)));
            d.RepeatBehavior = RepeatBehavior.Forever;
            dropingRect.BeginAnimation(Rectangle.StrokeDashOffsetProperty, d);
        }

        public void stopDragAnimation()
        {
            // BeginAnimation replaces the endless animation with a one-second, cubic-eased run of
            // 10 units from the current offset, so the dashes slow down rather than stopping at
            // once.
            double offset = dropingRect.StrokeDashOffset;
            DoubleAnimation d = new DoubleAnimation(offset, offset - 10,
                new Duration(TimeSpan.FromMilliseconds(1000)));
            d.EasingFunction = new CubicEase();
            dropingRect.BeginAnimation(Rectangle.StrokeDashOffsetProperty, d);
            dropingRect.StrokeDashOffset = offset;
        }

        private void DropGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            Arrow.Visibility = System.Windows.Visibility.Hidden;
            btnAction.Visibility = System.Windows.Visibility.Visible;
        }

        private void DropGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // The position is read with a null reference element. If it comes back as exactly
            // (0,0), the method returns and leaves the arrow hidden and the action button shown.
            var posPoint = Mouse.GetPosition(null);

            if(posPoint.X == 0 && posPoint.Y == 0)
                return;
            
            // Hidden, rather than Collapsed, keeps the arrow and the button in the layout, so
            // swapping them on hover does not move other elements.
            Arrow.Visibility = Visibility.Visible;
            btnAction.Visibility = Visibility.Hidden;
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            ButtonClick?.Invoke();
        }

        public void EnableDisableDropGridUI(Boolean enable)
        {
            // Collapsed, unlike the Hidden used on hover, also removes the grid and its text from
            // layout.
            DropGrid.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
            canvasTxt.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
