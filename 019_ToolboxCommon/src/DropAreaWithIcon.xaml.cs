/*
 * A drop target control that shows one of two texts depending on whether something has been
 * dropped, swaps that text for an action button while the mouse hovers, and shows an error text on
 * request. Callers drive it from outside: startDragAnimation during a drag, switchDropGridUI after
 * a drop, switchDragErr for a rejected drag. They listen to ButtonClick and FileNameClicked. The
 * waitMouseLeave flag, set by switchDropGridUI and by switchDragErr(true), blocks the hover swap
 * until the pointer has left once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ToolboxCommon
{
    public partial class DropAreaWithIcon : UserControl
    {
        /// <summary>
        /// Backing stores for the texts, icon and flags bound in XAML; the string ones default to
        /// empty, UseHoverAction to true and UseClickableTextblock to false.
        /// </summary>
        public static readonly DependencyProperty DropInitTxtProperty = DependencyProperty.Register("DropInitTxt", typeof(string), typeof(DropAreaWithIcon), new UIPropertyMetadata(String.Empty));
        public static readonly DependencyProperty FileIconProperty = DependencyProperty.Register("FileIcon", typeof(ImageSource), typeof(DropAreaWithIcon), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DropPastTxtProperty = DependencyProperty.Register("DropPastTxt", typeof(string), typeof(DropAreaWithIcon), new UIPropertyMetadata(String.Empty));
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(DropAreaWithIcon), new UIPropertyMetadata(String.Empty));
        public static readonly DependencyProperty DragErrProperty = DependencyProperty.Register("DragErr", typeof(string), typeof(DropAreaWithIcon), new UIPropertyMetadata(String.Empty));
        public static readonly DependencyProperty CanvasActionProperty = DependencyProperty.Register("CanvasAction", typeof(string), typeof(DropAreaWithIcon), new UIPropertyMetadata(String.Empty));
        public static readonly DependencyProperty UseHoverActionProperty = DependencyProperty.Register("UseHoverAction", typeof(bool), typeof(DropAreaWithIcon), new UIPropertyMetadata(true));
        public static readonly DependencyProperty UseClickableTextblockProperty = DependencyProperty.Register("UseClickableTextblock", typeof(bool), typeof(DropAreaWithIcon), new UIPropertyMetadata(false));

        /// <summary>
        /// Starts as Initial and becomes Dropped in switchDropGridUI; nothing in this class sets it
        /// back.
        /// </summary>
        internal enum DropAreaState
        {
            Initial,
            Dropped
        }

        /// <summary>
        /// Set after a drop or an error so MouseEnter leaves the layout alone; cleared on the next
        /// MouseLeave.
        /// </summary>
        bool waitMouseLeave = false;
        /// <summary>
        /// Lets stopDragAnimation return early when no animation was started.
        /// </summary>
        bool _canvasInAnimation = false;

        public event Action ButtonClick;
        public event Action FileNameClicked;

        private DropAreaState State { get; set; }

        public TextBlock FileTextBlock { get; private set; }

        public Image FileIconImg { get { return fileIcon; } }

        public DropAreaWithIcon()
        {
            InitializeComponent();

            State = DropAreaState.Initial;
            FileTextBlock = droppedFileName;
        }

        public string DropInitTxt
        {
            get { return (string)GetValue(DropInitTxtProperty); }
            set { SetValue(DropInitTxtProperty, value); }
        }

        public ImageSource FileIcon
        {
            get { return (ImageSource)GetValue(FileIconProperty); }
            set { SetValue(FileIconProperty, value); }
        }

        public string DropPastTxt
        {
            get { return (string)GetValue(DropPastTxtProperty); }
            set { SetValue(DropPastTxtProperty, value); }
        }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public string DragErr
        {
            get { return (string)GetValue(DragErrProperty); }
            set { SetValue(DragErrProperty, value); }
        }

        public string CanvasAction
        {
            get { return (string)GetValue(CanvasActionProperty); }
            set { SetValue(CanvasActionProperty, value); }
        }

        public bool UseHoverAction
        {
            get { return (bool)GetValue(UseHoverActionProperty); }
            set { SetValue(UseHoverActionProperty, value); }
        }

        public bool UseClickableTextblock
        {
            get { return (bool)GetValue(UseClickableTextblockProperty); }
            set { SetValue(UseClickableTextblockProperty, value); }
        }

        public void startDragAnimation()
        {
            // Reading the property returns the current animated value, so a restart continues from
            // where the dash pattern is.
            double _start = dropingRect.StrokeDashOffset;

            // Shifts the dash offset by 360 every 10 seconds and repeats, making the dashed border
            // appear to crawl.
            DoubleAnimation da = new DoubleAnimation(_start, _start - 360, new Duration(TimeSpan.FromMilliseconds(10000)));
            da.RepeatBehavior = RepeatBehavior.Forever;
            _canvasInAnimation = true;
            dropingRect.BeginAnimation(Shape.StrokeDashOffsetProperty, da);
        }

        public void stopDragAnimation()
        {
            if (!_canvasInAnimation)
                return;

            double _start = dropingRect.StrokeDashOffset;

            // Replaces the endless animation with a single 10-unit eased step over one second
            // starting from the current offset, so the border slows to a stop instead of jumping.
            DoubleAnimation da = new DoubleAnimation(_start, _start - 10, new Duration(TimeSpan.FromMilliseconds(1000)));
            da.EasingFunction = new CubicEase();
            dropingRect.BeginAnimation(Shape.StrokeDashOffsetProperty, da);
            // Sets the local value to the captured offset; while the new animation runs, its
            // output still takes precedence.
            dropingRect.StrokeDashOffset = _start;
            _canvasInAnimation = false;
        }

        private void DropGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The file name highlight is applied even when hover actions are off.
            if (UseClickableTextblock)
            {
                droppedFileName.Cursor = Cursors.Hand;
                // FindResource throws if the key is missing; the as cast leaves the background
                // null if the resource is not a SolidColorBrush.
                droppedFileName.Background = FindResource("ItemSelectedBrush") as SolidColorBrush;
            }

            if (!UseHoverAction)
                return;
            if (waitMouseLeave)
                return;

            // Hides whichever text belongs to the current state so the action button takes its
            // place.
            if (State == DropAreaState.Initial)
            {
                dropAreaInitTxt.Visibility = Visibility.Collapsed;
            }
            else if (State == DropAreaState.Dropped)
            {
                pasteGrid.Visibility = Visibility.Collapsed;
            }

            btnAction.Visibility = Visibility.Visible;
        }

        private void DropGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Always resets the file name look, undoing MouseEnter, before checking
            // UseHoverAction.
            droppedFileName.Cursor = Cursors.Arrow;
            droppedFileName.Background = null;

            if (!UseHoverAction)
                return;
            
            // The flag is cleared and the restore below still runs, so the state text reappears on
            // this leave.
            if (waitMouseLeave)
            {
                waitMouseLeave = false;
            }

            if (State == DropAreaState.Initial)
            {
                dropAreaInitTxt.Visibility = Visibility.Visible;
            }
            else if (State == DropAreaState.Dropped)
            {
                pasteGrid.Visibility = Visibility.Visible;
            }

            btnAction.Visibility = Visibility.Collapsed;
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
                ButtonClick();
        }

        public void hideActionBtn()
        {
            btnAction.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called after a successful drop: moves to the Dropped state, blocks the hover swap until
        /// the mouse leaves and winds down the border animation.
        /// </summary>
        public void switchDropGridUI()
        {
            dropAreaInitTxt.Visibility = Visibility.Collapsed;
            pasteGrid.Visibility = Visibility.Visible;
            btnAction.Visibility = Visibility.Collapsed;
            State = DropAreaState.Dropped;
            waitMouseLeave = true;
            stopDragAnimation();
        }

        /// <summary>
        /// With true the error text replaces both state texts; with false it is hidden and the text
        /// for the current state is shown again. Only the true branch sets waitMouseLeave.
        /// </summary>
        public void switchDragErr(bool error)
        {
            if (error)
            {
                dropAreaInitTxt.Visibility = Visibility.Collapsed;
                pasteGrid.Visibility = Visibility.Collapsed;
                dragErr.Visibility = Visibility.Visible;
                waitMouseLeave = true;
            }
            else
            {
                dragErr.Visibility = Visibility.Collapsed;

                if (State == DropAreaState.Initial)
                {
                    dropAreaInitTxt.Visibility = Visibility.Visible;
                }
                else if (State == DropAreaState.Dropped)
                {
                    pasteGrid.Visibility = Visibility.Visible;
                }
            }
        }

        private void droppedFileName_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (FileNameClicked != null)
                FileNameClicked();
        }
    }
}
