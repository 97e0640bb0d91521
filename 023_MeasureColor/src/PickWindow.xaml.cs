using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolboxCommon;

namespace MeasureColor
{
    /// <summary>
    /// The preview beside the cursor while a colour is picked: a loupe of the screen around the
    /// cursor, the colour under it and its text. CursorWindow's hooks drive it: a move shows the
    /// colour, a click keeps it, Esc cancels.
    /// </summary>
    public partial class PickWindow : Window
    {
        /// <summary>
        /// Screen pixels a side shown in the loupe; odd, so the picked pixel is its centre.
        /// </summary>
        private const int LOUPE_PIXELS = 11;

        private CursorWindow _cursorWindow;
        private Color _color;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public PickWindow()
        {
            InitializeComponent();
        }

        internal IntPtr Handle => new WindowInteropHelper(this).Handle;

        internal FrameworkElement PreviewControl => previewBorder;

        /// <summary>
        /// Shows the preview at the cursor and starts following it; without the input hooks the
        /// pick ends at once.
        /// </summary>
        internal void start()
        {
            Show();
            _cursorWindow = new CursorWindow(this);
            if (!_cursorWindow.IsValid)
            {
                finalize(false);
                return;
            }
            Win32Api.GetCursorPos(out Win32Api.POINT pt);
            pickColor(pt);
        }

        /// <summary>
        /// Reads the screen around the point (physical pixels) and shows the colour at its centre.
        /// </summary>
        internal void pickColor(Win32Api.POINT pt)
        {
            using (var bmp = new System.Drawing.Bitmap(LOUPE_PIXELS, LOUPE_PIXELS))
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                    g.CopyFromScreen(pt.x - LOUPE_PIXELS / 2, pt.y - LOUPE_PIXELS / 2, 0, 0, bmp.Size);
                var c = bmp.GetPixel(LOUPE_PIXELS / 2, LOUPE_PIXELS / 2);
                _color = Color.FromRgb(c.R, c.G, c.B);
                IntPtr hBitmap = bmp.GetHbitmap();
                try
                {
                    loupe.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
            swatch.Background = new SolidColorBrush(_color);
            txtColor.Text = ColorEngine.colorTransformer(_color, App.Prefs.Format);
            CursorHelper.setCursor(this, pt);
        }

        internal void pickAndSaveColor(Win32Api.POINT pt)
        {
            pickColor(pt);
            finalize(true);
        }

        /// <summary>
        /// Ends the pick: the hooks and the crosshair go, and the colour is kept when save is set.
        /// </summary>
        internal void finalize(bool save)
        {
            _cursorWindow?.close();
            _cursorWindow = null;
            if (save)
                App.Prefs.ChosenColor = _color;
            Close();
        }
    }
}
