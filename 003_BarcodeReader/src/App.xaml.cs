using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MFCapture;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace BarcodeReader
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            EntryPointBase<EntryPoint, App>.Start(ToolsGuids.BarcodeReader, Properties.Strings.toolName, args);
        }
    }

    public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
    {
        /// <summary>The camera source that means no camera; the same text as BarcodePrefs' default.</summary>
        internal static readonly string noCamera = "No Camera";

        public static BarcodePrefs Prefs { get; } = new BarcodePrefs();

        internal static MainWindow MainWnd { get; private set; }

        /// <summary>The camera chosen by selectCamera, null when there is none.</summary>
        internal static CaptureDevice CurrentCamera { get; private set; }

        private static readonly ToolIdentity _toolId = new ToolIdentity("BarcodeReader");
        private static readonly Client _toolChannel = new Client(_toolId);

        protected override void OnStartup(StartupEventArgs evn)
        {
            base.OnStartup(evn);
            if (closeOnLicenseExpired())
                return;
            MainWnd = new MainWindow();
            MainWnd.Closed += (s, e) => { MainWnd = null; };
            _toolChannel.SetToolState(ToolStates.On);
            handleArgs(evn.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _toolChannel.SetToolState(ToolStates.Off);
        }

        public void OnFirstInstance(string[] args)
        {
            _toolChannel.OnExitFromTool += s => MainWnd?.Close();
            CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
            Run();
            CEP.log(CEP.ACTION_QUIT);
        }

        public void OnSecondInstance(string[] args)
        {
            if (closeOnLicenseExpired())
                return;
            handleArgs(args);
        }

        private bool closeOnLicenseExpired()
        {
            if (!LicenseManager.canContinueWork())
            {
                MainWnd?.Close();
                LicenseManager.finishOnLicenseError();
                return true;
            }
            return false;
        }

        public void handleArgs(string[] args)
        {
            if (GetStateToolTypeFromArgs(args) == ApplicationType.About)
            {
                CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
                MainWnd?.showPanel(PanelTypes.About);
            }
            else
            {
                MainWnd?.showPanel(PanelTypes.Drop);
            }
            MainWnd?.Show();
            MainWnd?.restoreAndActivate();
        }

        /// <summary>
        /// Chooses the camera saved in the preferences, else the first one found, and saves the
        /// choice; with no camera the preference becomes noCamera.
        /// </summary>
        internal static void selectCamera(IList<CaptureDevice> cameras)
        {
            CurrentCamera = cameras.FirstOrDefault(c => c.Name == Prefs.cameraSource) ?? cameras.FirstOrDefault();
            Prefs.cameraSource = CurrentCamera?.Name ?? noCamera;
        }

        internal static void takePhotoClick()
        {
            MainWnd?.takePhoto();
        }
    }
}
