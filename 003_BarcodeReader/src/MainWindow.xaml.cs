using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MFCapture;
using ToolboxCommon;

namespace BarcodeReader
{
    /// <summary>
    /// Main window: the camera view with its results below; frames from the chosen camera are
    /// decoded until a code is read, and a picked image file is decoded at once.
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        private CameraPanel _cameraPanel;
        private ResultsPanel _resultsPanel;
        private bool _listening;

        public MainWindow() : base(PanelTypes.Drop)
        {
            InitializeComponent();
            Loaded += (s, e) => startCamera();
        }

        protected override void preparePanels(ToolPanelCollection panels)
        {
            _cameraPanel = new CameraPanel();
            _resultsPanel = new ResultsPanel();
            _cameraPanel.OnUploadImage += path =>
            {
                stopBarcodeListener();
                _resultsPanel.UploadAndReadImage(path);
            };
            var main = new StackPanel();
            main.Children.Add(_cameraPanel);
            main.Children.Add(_resultsPanel);
            panels.add(PanelTypes.Drop, main);
            panels.add(PanelTypes.About, new AboutPanel());
        }

        /// <summary>
        /// Lists the cameras, takes the chosen one and feeds its frames to the decoder.
        /// </summary>
        private void startCamera()
        {
            _cameraPanel.showPanels(CameraPanel.DisplayStyles.DetectCamera);
            App.selectCamera(CaptureDevice.enumerate());
            if (App.CurrentCamera == null)
            {
                _cameraPanel.showPanels(CameraPanel.DisplayStyles.NoCameraError);
                return;
            }
            try
            {
                App.CurrentCamera.start();
            }
            catch (Exception e)
            {
                Logging.PTLogExt("Camera start failed", e.Message);
                _cameraPanel.showPanels(CameraPanel.DisplayStyles.CameraBusyError);
                return;
            }
            _cameraPanel.showPanels(CameraPanel.DisplayStyles.Preview);
            _listening = true;
            App.CurrentCamera.FrameArrived += onFrameArrived;
        }

        private void onFrameArrived(BitmapSource frame)
        {
            Utils.execInDispatcher(() => { if (_listening) _resultsPanel.ReadContent(frame); });
        }

        /// <summary>
        /// Stops decoding camera frames, so that later frames don't replace the result shown.
        /// </summary>
        internal void stopBarcodeListener()
        {
            _listening = false;
            if (App.CurrentCamera != null)
                App.CurrentCamera.FrameArrived -= onFrameArrived;
        }

        /// <summary>
        /// Decodes the camera's current frame.
        /// </summary>
        internal void takePhoto()
        {
            var frame = App.CurrentCamera?.LastFrame;
            if (frame != null)
                _resultsPanel.ReadContent(frame);
        }

        protected override void OnClosed(EventArgs e)
        {
            stopBarcodeListener();
            App.CurrentCamera?.stop();
            base.OnClosed(e);
        }
    }
}
