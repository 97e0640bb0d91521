/*
 * One round handle on an ImageSelector's canvas that the user drags to resize the selection. Each
 * grip places itself by its centre and shows the resize cursor for its side or corner. During a
 * drag it keeps the offset between pointer and centre so the handle does not jump, and sends each
 * new position to the owner's tryMoveGrip. Mouse down and mouse up switch the owner between
 * Resizing and ResizeRect modes.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows;

namespace RecognizeText
{
    internal class SelectionGrip
    {
        internal enum GripTypes
        {
            TopLeft,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft,
            Left,
            MAX
        }

        internal Ellipse Control { get; } = new Ellipse();
        internal GripTypes GripType { get; set; }
        /// <summary>
        /// Reading returns WPF's IsVisible, which is false while a parent is hidden, so it can
        /// differ from what was last set.
        /// </summary>
        internal bool IsVisible { get => Control.IsVisible; set => Control.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        /// <summary>
        /// Converts between the grip's centre and its canvas left and top by half its size, so
        /// Width and Height must be set before Center is used.
        /// </summary>
        internal Point Center
        {
            get
            {
                return new Point(Canvas.GetLeft(Control) + Control.Width / 2, Canvas.GetTop(Control) + Control.Height / 2);
            }
            set
            {
                Canvas.SetLeft(Control, value.X - Control.Width / 2);
                Canvas.SetTop(Control, value.Y - Control.Height / 2);
            }
        }

        internal bool IsInDrag => _dragStart.HasValue;

        private ImageSelector _owner;
        private Vector? _dragStart;

        internal SelectionGrip(ImageSelector owner, GripTypes gripType)
        {
            _owner = owner;
            GripType = gripType;
            switch (gripType)
            {
                case GripTypes.TopLeft:
                case GripTypes.BottomRight:
                    Control.Cursor = Cursors.SizeNWSE;
                    break;
                case GripTypes.Top:
                case GripTypes.Bottom:
                    Control.Cursor = Cursors.SizeNS;
                    break;
                case GripTypes.TopRight:
                case GripTypes.BottomLeft:
                    Control.Cursor = Cursors.SizeNESW;
                    break;
                case GripTypes.Right:
                case GripTypes.Left:
                    Control.Cursor = Cursors.SizeWE;
                    break;
            }
            Control.Width = Control.Height = _owner.GripsSize;
            Control.Fill = _owner.GripsBackground;
            Control.Stroke = _owner.GripsStroke;
            Control.StrokeThickness = 1.0;

            Center = new Point();

            _owner.Canvas.Children.Add(Control);

            Control.MouseLeftButtonDown += onMouseLeftButtonDown;
            Control.MouseMove += onMouseMove;
            Control.MouseLeftButtonUp += onMouseLeftButtonUp;
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (IsInDrag)
            {
                // For example, a centre at (100, 50) and a press at (103, 52) store (-3, -2); a
                // pointer at (120, 60) then asks for a centre of (117, 58).
                Point newPos = e.GetPosition(_owner) + _dragStart.Value;
                _owner.tryMoveGrip(this, newPos);
            }
        }

        private void onMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = Center - e.GetPosition(_owner);
            // Capturing keeps move and up events coming to this grip when the pointer leaves it
            // during a fast drag.
            Control.CaptureMouse();
            _owner.setMode(ImageSelector.Modes.Resizing);
        }

        private void onMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragStart = null;
            Control.ReleaseMouseCapture();

            _owner.refreshGrips();

            // Removing and re-adding puts the grip last among the canvas children, so with equal
            // ZIndex it is drawn above the others.
            _owner.Canvas.Children.Remove(Control);
			_owner.Canvas.Children.Add(Control);

			_owner.setMode(ImageSelector.Modes.ResizeRect);
        }
        
    }
}
