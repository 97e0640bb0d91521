// Stand-in for the maker's camera library MFCapture (a Media Foundation camera capture and its WPF
// preview): only the members 003_BarcodeReader calls. A camera is a device that can't be had here, so
// the list of cameras is always empty and the tool shows its no-camera state.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MFCapture
{
    /// <summary>A capture device; it raises FrameArrived with each frame once started.</summary>
    public class CaptureDevice
    {
        public string Name { get; private set; }

        public BitmapSource LastFrame { get; private set; }

        public event Action<BitmapSource> FrameArrived;

        /// <summary>The cameras of this machine: none here.</summary>
        public static IList<CaptureDevice> enumerate()
        {
            return new List<CaptureDevice>();
        }

        public void start()
        {
        }

        public void stop()
        {
        }
    }

    /// <summary>The preview of a camera.</summary>
    public class RenderWindow : Image
    {
        public void attachCamera(CaptureDevice camera)
        {
            Source = camera?.LastFrame;
        }
    }
}
