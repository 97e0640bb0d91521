/*
 * Runs the ConvertVideo tool as a single-instance app. Each launch checks the licence, opens the
 * main window on the panel its arguments ask for and tells the agent the tool is On; exit tells it
 * Off. OnFirstInstance hooks the agent's exit request and blocks in Run between the launch and
 * quit log entries. A later launch passes its arguments to OnSecondInstance, which reuses the same
 * window. MainWnd is read from Application.MainWindow as a MainWindow, so it stays null until
 * performAction creates the window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;

namespace ConvertVideo
{
	/// <summary>
	/// Starts as 009_ConvertAudio's App does: the licence check, the agent channel, --about and
	/// --prefs.
	/// </summary>
	public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
	{
		internal static App Instance => Current as App;

		internal static MainWindow MainWnd => Instance.MainWindow as MainWindow;

		Client _agentChannel = new Client(new ToolIdentity("ConvertVideo"));

		public static ConvertVideoPrefs Prefs { get; } = new ConvertVideoPrefs();

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// When the licence forbids work, startup ends here, so no window is opened and the
			// agent never hears On.
			if (closeOnLicenseExpired()) return;

			performAction(e.Args);

			_agentChannel.SetToolState(ToolStates.On);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			_agentChannel.SetToolState(ToolStates.Off);
			base.OnExit(e);
		}

		public void OnFirstInstance(string[] args)
		{
			if (closeOnLicenseExpired()) return;

			_agentChannel.OnExitFromTool += (s) => MainWnd?.ForceClose();

			CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary()
			{
				{ "Type", _launchType },
				{ "TrialExpired", LicenseManager.License.IsTrialExpired() }
			});

			Run();

			CEP.log(CEP.ACTION_QUIT);
		}

		public void OnSecondInstance(string[] args)
		{
			if (!closeOnLicenseExpired())
				performAction(args);
		}

		private void performAction(string[] args)
		{
			PanelTypes panelId = PanelTypes.Undefined;
			// --about is checked first, so with both flags the About panel wins; with neither,
			// Undefined is passed on to the window.
			if (args.Contains("--about"))
			{
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
				panelId = PanelTypes.About;
			}
			else if (args.Contains("--prefs"))
			{
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "Preferences" } });
				panelId = PanelTypes.Preferences;
			}
			if (MainWnd == null)
			{
				MainWindow = new MainWindow(panelId) { ShowActivated = true };
			}
			MainWnd.showPanel(panelId);

			MainWindow.Show();
			MainWnd.restoreAndActivate();
		}

		private bool closeOnLicenseExpired()
		{
			if (!LicenseManager.canContinueWork())
			{
				MainWnd?.ForceClose();

				LicenseManager.finishOnLicenseError();
				return true;
			}
			return false;
		}

		/// <summary>
		/// progress is a fraction from 0 to 1, drawn over the backImage resource and sent to the
		/// agent as a TIFF.
		/// </summary>
		internal void sendProgressToAgent(double progress)
		{
			Image img = FindResource("backImage") as Image;
			var prepared = Utils.prepareProgressImage(MainWnd, img.Source, progress, 96, System.Windows.Media.Brushes.White);
			ImagePacket packet = new ImagePacket();
			packet.asTiff(prepared);
			_agentChannel.sendCommand(packet);
		}
	}
}
