using System.Windows;
using ArchiveCommon;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace EncryptFiles {
	public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable {
		/// <summary>
		/// Icons of the listed files, shared by every row of the file list.
		/// </summary>
		public static IconsCache IconsCache { get; } = new IconsCache();

		internal static MainWindow MainWnd { get; private set; }

		private static readonly Client _toolChannel = new Client(new ToolIdentity("EncryptFiles"));

		protected override void OnStartup(StartupEventArgs evn) {
			base.OnStartup(evn);
			// The licence is checked before any window is created.
			if (closeOnLicenseExpired())
				return;
			MainWnd = new MainWindow();
			MainWnd.Closed += (s, e) => { MainWnd = null; };
			_toolChannel.SetToolState(ToolStates.On);
			handleArgs(evn.Args);
		}

		protected override void OnExit(ExitEventArgs e) {
			base.OnExit(e);
			_toolChannel.SetToolState(ToolStates.Off);
		}

		public void OnFirstInstance(string[] args) {
			_toolChannel.OnExitFromTool += s => MainWnd?.Close();
			CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary() { { "Type", _launchType } });
			Run();
			CEP.log(CEP.ACTION_QUIT);
		}

		public void OnSecondInstance(string[] args) {
			if (closeOnLicenseExpired())
				return;
			handleArgs(args);
		}

		/// <summary>
		/// Returns true when the licence is invalid: the window is closed and the licence dialog
		/// shown.
		/// </summary>
		private bool closeOnLicenseExpired() {
			if (!LicenseManager.canContinueWork()) {
				MainWnd?.Close();
				LicenseManager.finishOnLicenseError();
				return true;
			}
			return false;
		}

		/// <summary>
		/// --about opens the About panel; existing paths among the arguments are loaded as if
		/// dropped.
		/// </summary>
		private void handleArgs(string[] args) {
			if (GetStateToolTypeFromArgs(args) == ApplicationType.About) {
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
				MainWnd.showPanel(PanelTypes.About);
			}
			else {
				MainWnd.loadFiles(SevenZWrapper.GetFilesFromArgs(args));
			}
			MainWnd.Show();
			MainWnd.restoreAndActivate();
		}
	}
}
