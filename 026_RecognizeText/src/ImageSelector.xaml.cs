/*
 * Shows a bitmap scaled to fit and centred on a canvas, and lets the user drag out, move and
 * resize a rectangular selection over it, then copy the selected pixels into a new bitmap. The
 * selection is kept as SelectionAspect, fractions of the displayed image. getAspectRectInCanvas
 * turns it into canvas coordinates for drawing, and SelectionRect turns it into a pixel rectangle
 * for cropping. Mouse handlers drive a mode state machine whose visuals and cursors setMode sets.
 * Any code that changes SelectionAspect or the image layout must then call updateSelectionArea,
 * which redraws the dimmed overlay and the eight SelectionGrip handles; the grips call back into
 * tryMoveGrip.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ToolboxCommon;

namespace RecognizeText
{
    /// <summary>
    /// Interaction logic for ImageSelector.xaml
    /// </summary>
    public partial class ImageSelector : UserControl
    {
        public Brush GripsStroke { get; set; } = Brushes.White;

        public Brush GripsBackground { get; set; } = new SolidColorBrush(Color.FromArgb(255, 216, 216, 216));
        public double GripsSize { get; set; } = 14;

        /// <summary>
        /// Another name for Source: it reads and writes the same dependency property, so setting it
        /// also triggers updateImageSource.
        /// </summary>
        public BitmapSource ImageText
        {
            get { return Source; }
            set { Source = value; }
        }
        /// <summary>
        /// Whether the current selection has an area
        /// </summary>
        public bool HasSelection => SelectionRect.HasArea;
        /// <summary>
        /// Grab the current selection
        /// </summary>
        public Int32Rect SelectionRect
        {
            get
            {
                // Scales the fractional selection by the bitmap's pixel size and floors each part.
                // For example, a 1000x500 bitmap with aspect (0.25, 0.1, 0.5, 0.333) gives (250,
                // 50, 500, 166). With no source the result is Empty, so HasSelection is false.
                var bmp = this.Source;
                if (bmp == null) return Int32Rect.Empty;
                int width = bmp.PixelWidth, height = bmp.PixelHeight;
                Rect sel = this.SelectionAspect;
                return new Int32Rect((int)Math.Floor(sel.X * width), (int)Math.Floor(sel.Y * height),
                                     (int)Math.Floor(sel.Width * width), (int)Math.Floor(sel.Height * height));
            }
        }

        /// <summary>
        /// Grab selected Image
        /// </summary>
        public BitmapSource getSelectedImage()
        {
            // Returns null in three cases: no source, a selection with no area, or any exception
            // while copying. Callers cannot tell these apart.
            var bmp = Source;
            if (bmp == null) return null;
            try
            {
                Int32Rect rc = this.SelectionRect;
                if (!rc.HasArea) return null;
                // Bytes per row for the cropped region, with bits per pixel rounded up to whole
                // bytes. A 32 bpp format gives (32+7)/8 = 4, so a 200-pixel-wide selection needs a
                // stride of 800.
                int stride = rc.Width * ((bmp.Format.BitsPerPixel + 7) / 8);
                byte[] data = new byte[stride * rc.Height];
                bmp.CopyPixels(rc, data, stride, 0);
                // The crop keeps the source's pixel format and palette but is always stamped 96
                // DPI, whatever the source DPI was.
                return BitmapSource.Create(rc.Width, rc.Height, 96.0, 96.0, bmp.Format,
                    bmp.Palette, data, stride);
            }
            catch 
            {
                return null;
            }
        }
        /// <summary>
        /// Grab or set the source image
        /// </summary>
        public BitmapSource Source
        {
            // The bitmap is stored on this control under Image.SourceProperty. Writing it raises
            // OnPropertyChanged, which routes the change to updateImageSource.
            get { return GetValue(Image.SourceProperty) as BitmapSource; }
            set { SetValue(Image.SourceProperty, value); }
        }
        /// <summary>
        /// Grab the canvas
        /// </summary>
        internal Canvas Canvas => _canvas;
        /// <summary>
        /// Grab or set the selection area
        /// </summary>


        public Rect SelectionAspect { get; private set; } = new Rect(0, 0, 1, 1); 
        /// <summary>
        /// The overlay path is the image rectangle (_selRect) with the selection rectangle
        /// (_selHole) cut out of it. Only the two Rect values are updated later; the combined
        /// geometry is built once in initControls.
        /// </summary>
        private RectangleGeometry _selRect = new RectangleGeometry();
        private RectangleGeometry _selHole = new RectangleGeometry();
        private CombinedGeometry _selectionGeom = new CombinedGeometry();
        /// <summary>
        /// Indexed by GripTypes value. initControls and refreshGrips assign type i to slot i, and
        /// updateGrips places slot 0 at the top-left corner and goes clockwise.
        /// </summary>
        private SelectionGrip[] _grips = new SelectionGrip[8];

        /// <summary>
        /// The mouse handlers read this to decide what a press, move or release means. Only setMode
        /// assigns it.
        /// </summary>
        private Modes _mode;
        /// <summary>
        /// The canvas point where the current drag began. It anchors one corner while drawing and
        /// is the reference for the offset while moving.
        /// </summary>
        private Point _startPt;
        /// <summary>
        /// A snapshot of SelectionAspect taken at mouse-down. moveSelectionArea offsets this
        /// snapshot by the total drag distance, so it does not add up small per-move deltas.
        /// </summary>
        private Rect _storedSelection;
        /// <summary>
        /// True once the current drag has been inside the image. Until then, moves in DrawRect keep
        /// re-anchoring _startPt instead of drawing.
        /// </summary>
        bool PreviouslyInsideImgArea;
        /// <summary>
        /// The last fractional width and height computed by setSelectionArea. They are reused when
        /// the pointer goes past the image's left or top edge.
        /// </summary>
        private double prevWidth;
        private double prevHeight;
        public enum Modes
        {
            None,
            SelectCorner,
            DrawRect,
            ResizeRect,
            Resizing,
            MoveRect,
        }
        public ImageSelector()
        {
            // initControls must run after InitializeComponent because it assigns to _selection,
            // which comes from the XAML.
            InitializeComponent();
            initControls();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only a change to the image source matters here; all other property changes go to the
            // base class alone.
            if (e.Property == Image.SourceProperty)
                updateImageSource();
        }

        /// <summary>
        /// Initial control setup
        /// </summary>
        private void initControls()
        {
            // Exclude removes Geometry2 from Geometry1, so the overlay covers the image everywhere
            // except the selection, which shows through as a hole.
            _selectionGeom.GeometryCombineMode = GeometryCombineMode.Exclude;
            _selectionGeom.Geometry1 = _selRect;
            _selectionGeom.Geometry2 = _selHole;
            _selection.Data = _selectionGeom;

            // Each grip is built with its own slot index as its type, matching the positions used
            // in updateGrips.
            for (int i = 0; i < 8; ++i)
                _grips[i] = new SelectionGrip(this, (SelectionGrip.GripTypes)i);

            showGrips(false);
        }

        private void onControlLoaded(object sender, RoutedEventArgs e)
        {
            // Entering SelectCorner on load starts the control with an empty selection, ready for
            // the first drag.
            setMode(Modes.SelectCorner);
        }
        /// <summary>
        /// Switch to a new mode
        /// </summary>
        internal void setMode(Modes newMode)
        {
            // Each case sets the image and overlay visibility, the grips and the cursors. Cases
            // without an override assignment (SelectCorner, Resizing) leave Mouse.OverrideCursor
            // as it was, which is why onSizeChanged clears it after calling this.
            switch (newMode)
            {
                case Modes.None:
                    Mouse.OverrideCursor = null;
                    _image.Visibility = Visibility.Collapsed;
                    _image.Cursor = Cursors.Arrow;
                    _selection.Visibility = Visibility.Collapsed;
                    updateSelectionArea();
                    showGrips(false);
                    break;
                case Modes.SelectCorner:
                    // Starting a new selection discards the old one. getSelectedImage returns null
                    // until a new rectangle is drawn.
                    SelectionAspect = new Rect(0, 0, 0, 0);
                    updateSelectionArea();
                    _selection.Visibility = Visibility.Collapsed;
                    _image.Visibility = Visibility.Visible;
                    _image.Cursor = Cursors.Arrow;
                    showGrips(false);
                    break;
                case Modes.DrawRect:
                    Mouse.OverrideCursor = Cursors.Cross;
                    _image.Visibility = Visibility.Visible;
                    _image.Cursor = Cursors.Arrow;
                    _selection.Visibility = Visibility.Visible;
                    showGrips(true);
                    break;
                case Modes.ResizeRect:
                    Mouse.OverrideCursor = null;
                    _image.Visibility = Visibility.Visible;
                    _image.Cursor = Cursors.Hand;
                    _selection.Visibility = Visibility.Visible;
                    showGrips(true);
                    updateSelectionArea();
                    break;
                case Modes.MoveRect:
                    Mouse.OverrideCursor = Cursors.Hand;
                    _image.Visibility = Visibility.Visible;
                    _image.Cursor = Cursors.Hand;
                    _selection.Visibility = Visibility.Visible;
                    showGrips(true);
                    break;
            }
            // The mode is stored only after the switch, so a handler that calls setMode sees the
            // new mode only once setMode returns.
            _mode = newMode;
            // Every mode change hides the crosshair lines. In SelectCorner, the next mouse move
            // redraws them through moveSectionCursor.
            hideCrossSectionCursor();
        }
        /// <summary>
        /// Configure selection area by finding aspect-ratio coordinates of a selection rectangle
        /// against the image
        /// </summary>
        private void setSelectionArea(Point pt)
        {
            try
            {
                // Builds the selection from the _startPt anchor to pt. Width and height are
                // measured from the anchor as fractions of the displayed image size.
                double width, height=0;
                Rect imageRct = getImageRectInCanvas();
                Rect selected = getSelectionRectInCanvas();

                // When the pointer is left of the image, pt.X is pinned to the left edge and the
                // last good width is reused. Going past the right edge needs no special case,
                // because the width is capped to 1 - x below.
                if (!IsInsideImageArea(pt) && pt.X <= imageRct.Left)
                {
                    width = prevWidth;
                    pt.X = imageRct.Left;
                }
                else
                    width = prevWidth = Math.Abs(pt.X - _startPt.X) / _image.Width;

                // This check uses pt after any pinning of X above. Vertical overflow above the
                // image is handled the same way as the left edge.
                if (!IsInsideImageArea(pt) && pt.Y <= imageRct.Top)
                {
                    height = prevHeight;
                    pt.Y = imageRct.Top;
                }
                else
                    height = prevHeight = Math.Abs(pt.Y - _startPt.Y) / _image.Height;

                double x = Math.Min(_startPt.X, pt.X );
                double y = Math.Min(_startPt.Y, pt.Y );

                // Require the selection area to be within bounds of the image
                x = clamp(x, imageRct.Left, imageRct.Right);
                y = clamp(y, imageRct.Top, imageRct.Bottom);

                // Convert pixel coordinates to aspect-ratio
                x = clamp((x - imageRct.Left) / imageRct.Width, 0, 1);
                y = clamp((y - imageRct.Top) / imageRct.Height, 0, 1);

                // Caps width and height so the rectangle ends at the image edge. For an image at
                // left 50 and 400 wide, an anchor at 250 and a pointer at 500 give x = 0.5 and
                // width = min(0.625, 0.5) = 0.5.
                SelectionAspect = new Rect(x, y, Math.Min(width, 1 - x), Math.Min(height, 1 - y));
                updateSelectionArea();
            }
            catch (Exception ex)
            {
                // Any failure while computing the area is logged, and the control falls back to an
                // empty selection in SelectCorner.
                Logging.PTLog("Exception occured. Reverting to selection - {0}", ex.Message);
                setMode(Modes.SelectCorner);
            }
        }

        /// <summary>
        /// Drag existing selection area and validate new area once done
        /// </summary>
        private bool moveSelectionArea(Point pt, bool finalize)
        {
            // Create a clamped selection rectangle
            Rect imageRct = getImageRectInCanvas();
            // The pointer is clamped to the image first, so dragging outside it cannot move the
            // offset beyond the image bounds.
            pt.X = clamp(pt.X, imageRct.Left, imageRct.Right);
            pt.Y = clamp(pt.Y, imageRct.Top, imageRct.Bottom);
            Rect sel = getAspectRectInCanvas(_storedSelection);

            // Moves the stored selection by the total drag since mouse-down. On the initial call
            // from canvasMouseDown, pt equals _startPt, so the offset is zero.
            var diff = (pt - _startPt);
            sel.Offset(diff);

            // Ensure offset remains within bounds
            if (sel.X < imageRct.Left)
                sel.X = imageRct.Left;
            if (sel.Y < imageRct.Top)
                sel.Y = imageRct.Top;
            // The right and bottom checks run after the left and top ones. For an image spanning
            // 50..450, a 100-wide selection dragged to x = 400 has Right = 500, so it is pushed
            // back to x = 350.
            if (sel.Right > imageRct.Right)
                sel.X = imageRct.Right - sel.Width;
            if (sel.Bottom > imageRct.Bottom)
                sel.Y = imageRct.Bottom - sel.Height;

            // Only on release is the rectangle intersected with the image. If nothing is left, the
            // method returns false, and the caller drops the selection by going to SelectCorner.
            if (finalize)
            {
                sel.Intersect(imageRct);
                if (sel.IsEmpty)
                    return false;
            }
            SelectionAspect = new Rect((sel.X - imageRct.X) / imageRct.Width,
                                       (sel.Y - imageRct.Y) / imageRct.Height,
                                        sel.Width / imageRct.Width,
                                        sel.Height / imageRct.Height);
            updateSelectionArea();
            return true;
        }
        /// <summary>
        /// Show/hide the grips
        /// </summary>
        void showGrips(bool isVisible)
        {
            foreach (var grip in _grips)
                grip.IsVisible = isVisible;
        }

        /// <summary>
        /// Update control after setting new image source
        /// </summary>
        void updateImageSource()
        {
            // A null source is ignored, so the previous image, selection and mode remain as they
            // were.
            if (Source == null)
                return;
            BitmapSource img = Source;
            Modes newMode = _mode;

            // A new bitmap resets the selection to the whole image. setMode(SelectCorner) below
            // then replaces it with an empty rectangle. For the same bitmap, as on a resize, only
            // the layout is refitted and the current mode is reapplied.
            if(_image.Source != img)
            {
                _image.Source = img;
                newMode = Modes.SelectCorner;
                SelectionAspect = new Rect(0, 0, 1, 1);
            }
            if(img != null)
            {
                updateImageSize();
                setMode(newMode);
            }
        }

        /// <summary>
        /// Uses one uniform scale so the whole image fits, then centres it. For example, an 800x600
        /// control with a 1600x800 image gives scales 0.5 and 0.75, so the image is shown at
        /// 800x400 at left 0, top 100.
        /// </summary>
        void updateImageSize()
        {
            // Source = 96DPI
            var src = _image.Source;
            // calc scale to size image
            double widthScale = ActualWidth / src.Width;
            double heightScale = ActualHeight / src.Height;
            double minScale = Math.Min(widthScale, heightScale);

            _image.Width = minScale * src.Width;
            _image.Height = minScale * src.Height;

            Canvas.SetLeft(_image, (ActualWidth - _image.Width) / 2);
            Canvas.SetTop(_image, (ActualHeight - _image.Height) / 2);
        }

        /// <summary>
        /// Moved a grip and adjust selection
        /// </summary>
        internal void tryMoveGrip(SelectionGrip grip, Point pt)
        {
            // The pointer is clamped to the image. sel is then edited while oldrc keeps the
            // pre-drag edges fixed for the move helpers.
            Rect img = getImageRectInCanvas();
            pt = clampPoint(pt, img);
            var oldrc = getSelectionRectInCanvas();
            Rect sel = oldrc;

            switch (grip.GripType)
            {
                case SelectionGrip.GripTypes.TopLeft:
                    moveLeft(pt.X, ref sel, ref img, ref oldrc);
                    moveTop(pt.Y, ref sel, ref img, ref oldrc);
                    // If a drag reaches or crosses the opposite edge, the helpers clamp that side
                    // to zero size. The grip's type is then swapped to the mirrored handle, so
                    // further dragging acts on the other side.
                    if (sel.Height <= 1 && sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.BottomRight;
                    else if (sel.Height <= 1)
                        grip.GripType = SelectionGrip.GripTypes.BottomLeft;
                    else if (sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.TopRight;
                    break;
                case SelectionGrip.GripTypes.Top:
                    moveTop(pt.Y, ref sel, ref img, ref oldrc);
                    if (sel.Height <= 1)
                        grip.GripType = SelectionGrip.GripTypes.Bottom;
                    break;
                case SelectionGrip.GripTypes.TopRight:
                    moveRight(pt.X, ref sel, ref img, ref oldrc);
                    moveTop(pt.Y, ref sel, ref img, ref oldrc);
                    if (sel.Height <= 1 && sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.BottomLeft;
                    else if (sel.Height <= 1)
                        grip.GripType = SelectionGrip.GripTypes.BottomRight;
                    else if (sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.TopLeft;
                    break;
                case SelectionGrip.GripTypes.Right:
                    moveRight(pt.X, ref sel, ref img,ref oldrc);
                    if (sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.Left;
                    break;
                case SelectionGrip.GripTypes.BottomRight:
                    moveRight(pt.X, ref sel, ref img, ref oldrc);
                    moveBottom(pt.Y, ref sel, ref img, ref oldrc);
                    if (sel.Height <= 1 && sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.TopLeft;
                    else if (sel.Height <= 1)
                        grip.GripType = SelectionGrip.GripTypes.TopRight;
                    else if (sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.BottomLeft;
                    break;
                case SelectionGrip.GripTypes.Bottom:
                    moveBottom(pt.Y, ref sel, ref img, ref oldrc);
                    if (sel.Height <= 1)
                        grip.GripType = SelectionGrip.GripTypes.Top;
                    break;
                case SelectionGrip.GripTypes.BottomLeft:
                    moveLeft(pt.X, ref sel, ref img, ref oldrc);
                    moveBottom(pt.Y, ref sel, ref img, ref oldrc);
                    if (sel.Height <= 1 && sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.TopRight;
                    else if (sel.Height <= 1)
                        grip.GripType = SelectionGrip.GripTypes.TopLeft;
                    else if (sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.BottomRight;
                    break;
                case SelectionGrip.GripTypes.Left:
                    moveLeft(pt.X, ref sel, ref img, ref oldrc);
                    if (sel.Width <= 1)
                        grip.GripType = SelectionGrip.GripTypes.Right;
                    break;
            }
            // A selection 1 DIP or thinner is not committed. SelectionAspect keeps its previous
            // value for this move, and only the grip type may have changed.
            if (sel.Width <= 1 || sel.Height <= 1)
                return;

            // The canvas rectangle is converted back to fractions relative to the image's top-left
            // corner and displayed size.
            SelectionAspect = new Rect((sel.X - img.X) / _image.Width,
                                       (sel.Y - img.Y) / _image.Height,
                                        sel.Width / _image.Width,
                                        sel.Height / _image.Height);
            updateSelectionArea();
        }

        private void updateSelectionArea()
        {
            // Refreshes both rectangles of the overlay geometry and the grip positions from the
            // current image layout and SelectionAspect.
            Rect img = getImageRectInCanvas();
            _selRect.Rect = img;

            Rect sel = getSelectionRectInCanvas();
            _selHole.Rect = sel;

            updateGrips();
        }

        /// <summary>
        /// Moves the left edge while the old right edge stays fixed. x is limited to the range from
        /// the image's left edge to the old right edge, so the width ends between zero and the
        /// original right extent.
        /// </summary>
        private void moveLeft(double x, ref Rect movedRc, ref Rect imgRc, ref Rect sel)
        {
            movedRc.X = clamp(x, imgRc.Left, sel.Right);
            movedRc.Width = sel.Right - movedRc.X;
        }
        /// <summary>
        /// Moves the top edge with the old bottom edge fixed, in the same way as moveLeft.
        /// </summary>
        private void moveTop(double y, ref Rect movedRc, ref Rect imgRc, ref Rect sel)
        {
            movedRc.Y = clamp(y, imgRc.Top, sel.Bottom);
            movedRc.Height = sel.Bottom - movedRc.Y;
        }
        /// <summary>
        /// Keeps the old left edge and sets the width from it to x. x is limited to the range from
        /// that edge to the image's right edge, so the width is never negative.
        /// </summary>
        private void moveRight(double x, ref Rect movedRc, ref Rect imgRc, ref Rect sel)
        {
            x = clamp(x, sel.X, imgRc.Right);
            movedRc.Width = x - sel.X;
        }
        /// <summary>
        /// Keeps the old top edge and sets the height from it to y, in the same way as moveRight.
        /// </summary>
        private void moveBottom(double y, ref Rect movedRc, ref Rect imgRc, ref Rect sel)
        {
            y = clamp(y, sel.Y, imgRc.Bottom);
            movedRc.Height = y - sel.Y;
        }

        private void updateGrips()
        {
            // Places the eight grips clockwise from the top-left: corners in even slots, edge
            // midpoints in odd slots.
            Rect s = getSelectionRectInCanvas();
            _grips[0].Center = s.TopLeft;
            _grips[1].Center = new Point(s.X + s.Width / 2, s.Y);
            _grips[2].Center = s.TopRight;
            _grips[3].Center = new Point(s.Right, s.Y + s.Height / 2);
            _grips[4].Center = s.BottomRight;
            _grips[5].Center = new Point(s.X + s.Width / 2, s.Bottom);
            _grips[6].Center = s.BottomLeft;
            _grips[7].Center = new Point(s.X, s.Y + s.Height / 2);
        }
        /// <summary>
        /// Restores every grip to its default type after any swaps made in tryMoveGrip, then
        /// redraws.
        /// </summary>
        public void refreshGrips()
        {
            for (int i = 0; i < 8; ++i)
                _grips[i].GripType = (SelectionGrip.GripTypes)i;
            updateSelectionArea();
        }

        private Rect getImageRectInCanvas() => new Rect(Canvas.GetLeft(_image), Canvas.GetTop(_image),
                                                        _image.Width, _image.Height);

        /// <summary>
        /// Fractions to canvas coordinates. For an image at (0, 100) shown at 800x400, aspect
        /// (0.25, 0.5, 0.5, 0.25) becomes (200, 300, 400, 100).
        /// </summary>
        private Rect getAspectRectInCanvas(Rect rc) => new Rect((rc.X * _image.Width) + Canvas.GetLeft(_image),
                                                               (rc.Y * _image.Height) + Canvas.GetTop(_image),
                                                               rc.Width * _image.Width, rc.Height * _image.Height);

        private Rect getSelectionRectInCanvas() =>getAspectRectInCanvas(SelectionAspect);

        private Point clampPoint(Point pt, Rect rc)
        {
            pt.X = clamp(pt.X, rc.Left, rc.Right);
            pt.Y = clamp(pt.Y, rc.Top, rc.Bottom);
            return pt;
        }

        /// <summary>
        /// When min exceeds max, the two bounds swap roles, so v still ends up between them:
        /// clamp(5, 10, 0) returns 5. When min equals max, the result is that value.
        /// </summary>
        private double clamp(double v, double min, double max) //Slightly flexible for when min greater than max
        {
            if (min < max)
            {
                v = Math.Min(v, max);
                return Math.Max(v, min);
            }
            v = Math.Min(v, min);
            return Math.Max(v, max);
        }

        private void onSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Refits the image to the new size. The selection is then dropped by going to
            // SelectCorner, because old canvas positions no longer match the new layout.
            updateImageSource();
            setMode(Modes.SelectCorner);
            Mouse.OverrideCursor = null;
        }

        private void moveSectionCursor()
        {
            // Draws a double-line crosshair. Each arm starts 25 DIP from the pointer and runs to
            // the image edge, and the second set is offset by 1 to thicken the lines.
            Mouse.OverrideCursor = Cursors.Cross;
            var pointerPosition = Mouse.GetPosition(this.Canvas);
            Rect img = getImageRectInCanvas();

            moveLine(this._leftLine, pointerPosition.X - 25, pointerPosition.Y, img.Left + 1, pointerPosition.Y);
            moveLine(this._topLine, pointerPosition.X, pointerPosition.Y - 25, pointerPosition.X, img.Top + 1);
            moveLine(this._rightLine, pointerPosition.X + 25, pointerPosition.Y, img.Right - 1, pointerPosition.Y);
            moveLine(this._bottomLine, pointerPosition.X, pointerPosition.Y + 25, pointerPosition.X, img.Bottom - 1);
            
            moveLine(this._leftLine2, pointerPosition.X - 25, pointerPosition.Y + 1, img.Left + 2, pointerPosition.Y + 1);
            moveLine(this._topLine2, pointerPosition.X + 1, pointerPosition.Y - 25, pointerPosition.X + 1, img.Top + 2);
            moveLine(this._rightLine2, pointerPosition.X + 25, pointerPosition.Y + 1, img.Right - 2, pointerPosition.Y + 1);
            moveLine(this._bottomLine2, pointerPosition.X + 1, pointerPosition.Y + 25, pointerPosition.X + 1, img.Bottom - 2);


        }

        /// <summary>
        /// Collapses all eight crosshair lines, both sets of four.
        /// </summary>
        private void hideCrossSectionCursor()
        {
            this._leftLine2.Visibility = this._topLine2.Visibility = this._rightLine2.Visibility = this._bottomLine2.Visibility =
                this._leftLine.Visibility = this._topLine.Visibility = this._rightLine.Visibility = this._bottomLine.Visibility = Visibility.Collapsed;
        }

        private void moveLine(Line line, double x1, double y1, double x2, double y2)
        {
            var pointerPosition = Mouse.GetPosition(this.Canvas);
            // An arm is shown only when the pointer and both of its ends are inside the image.
            // Near an edge, an arm whose start would lie outside the image is hidden.
            if (!IsInsideImageArea(pointerPosition))
            {
                line.Visibility = Visibility.Collapsed;
                return;
            }
            if (IsInsideImageArea(new Point(x2, y2)) &&
                IsInsideImageArea(new Point(x1, y1)))
            {
                line.X1 = x1;
                line.Y1 = y1;
                line.X2 = x2;
                line.Y2 = y2;
                line.Visibility = Visibility.Visible;
            }
            else
            {
                line.Visibility = Visibility.Collapsed;
            }
        }

        private bool IsInsideImageArea(Point p)
        {
            Rect imageRct = getImageRectInCanvas();
            // Rect.Contains counts points on the border as inside, so a pointer exactly on the
            // image edge counts as inside.
            if (!imageRct.Contains(p))
            {
                return false;
            }
            return true;
        }

        private void canvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reset on every press. A drag only counts as inside the image once this press or a
            // later move lands on it.
            this.PreviouslyInsideImgArea = false;
            e.Handled = true;
            switch (_mode)
            {
                case Modes.SelectCorner:
                    // Capturing the mouse keeps move and release events coming to the canvas even
                    // when the pointer leaves it. canvasMouseUp releases the capture.
                    this.Canvas.CaptureMouse();
                    _startPt = e.GetPosition(this.Canvas);

                    // A press outside the image still enters DrawRect, but with grips hidden.
                    // canvasMouseMove then keeps moving the anchor until the pointer reaches the
                    // image.
                    if (!IsInsideImageArea(_startPt))
                    {
                        setMode(Modes.DrawRect);
                        showGrips(false);
                        return;
                    }
                    this.PreviouslyInsideImgArea = true;
                    // Gives a zero-size selection at the press point, which the drag then grows.
                    setSelectionArea(_startPt);
                    setMode(Modes.DrawRect);
                    break;
                case Modes.ResizeRect:
                    this.Canvas.CaptureMouse();
                    _startPt = e.GetPosition(this.Canvas);
                    // Saved before any mode change so that moveSelectionArea can offset from the
                    // selection as it was at the press.
                    _storedSelection = SelectionAspect;
                    Rect sel = getSelectionRectInCanvas();

                    // A press outside the selection but inside the image starts a new rectangle
                    // from this point. A press outside the image clears the selection.
                    if (!sel.Contains(_startPt))
                    {
                        if (!IsInsideImageArea(_startPt))
                        {
                            setMode(Modes.SelectCorner);
                            return;
                        }
                        this.PreviouslyInsideImgArea = true;
                        setMode(Modes.DrawRect);
                    }
                    else
                    {
                        moveSelectionArea(_startPt, false);
                        setMode(Modes.MoveRect);
                    }
                    break;
            }
        }

        private void canvasMouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(this.Canvas);
            switch (_mode)
            {
                case Modes.SelectCorner:
                    moveSectionCursor();
                    break;
                case Modes.DrawRect:
                    // Before the drag reaches the image, the anchor follows the pointer. The
                    // rectangle therefore starts where the pointer first enters the image.
                    if (!IsInsideImageArea(pt) && !this.PreviouslyInsideImgArea)
                    {
                        showGrips(false);
                        _startPt = e.GetPosition(this.Canvas);
                        return;
                    }
                    this.PreviouslyInsideImgArea = true;
                    showGrips(true);
                    setSelectionArea(pt);
                    break;
                case Modes.MoveRect:
                    // Moves are drawn live without the final intersection check, which runs only
                    // on release.
                    moveSelectionArea(pt, false);
                    break;
            }

        }

        private void canvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Canvas.ReleaseMouseCapture();
            switch (_mode)
            {
                case Modes.DrawRect:
                    Rect selectedRc = getSelectionRectInCanvas();
                    // A rectangle 1 DIP or less in either direction is treated as a plain click,
                    // and the selection is discarded.
                    if (selectedRc.Width <= 1 || selectedRc.Height <= 1)
                        setMode(Modes.SelectCorner);
                    else
                    {
                        // The rectangle is recomputed at the release point so the final selection
                        // matches where the button came up, before the grips become active.
                        setSelectionArea(e.GetPosition(this.Canvas));
                        setMode(Modes.ResizeRect);
                        showGrips(true);
                    }
                    break;
                case Modes.MoveRect:
                    // A move that leaves no overlap with the image drops the selection. Otherwise
                    // the control returns to the resize state with grips.
                    if (moveSelectionArea(e.GetPosition(this.Canvas), true))
                        setMode(Modes.ResizeRect);
                    else
                        setMode(Modes.SelectCorner);
                    break;
            }
            hideCrossSectionCursor();
        }

        private void canvasMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the canvas hides the crosshair and clears the application-wide cursor
            // override set by SelectCorner moves and by DrawRect or MoveRect.
            hideCrossSectionCursor();
            Mouse.OverrideCursor = null;
        }

        internal void OnEscDelPressed()
        {
            // Discards the current selection and returns to waiting for a new drag.
            this.setMode(Modes.SelectCorner);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so it is cleared when the
            // pointer leaves the control as well.
            Mouse.OverrideCursor = null;
        }
    }
}
