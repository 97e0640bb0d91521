/*
 * Application object for the audio conversion tool. It checks the license on every launch, turns
 * command-line arguments into a shown main window on a chosen panel, and reports its on/off state
 * and progress images to an agent over a Client channel. OnFirstInstance runs the message loop for
 * the first process, while OnStartup and OnSecondInstance both pass arguments to performAction.
 * performAction creates the single MainWindow on first use and reuses it after that. Prefs is one
 * static object that every caller shares.
 */
using ConvertCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace ConvertAudio
{
	public partial class App : ToolboxApplication, ISingleInstanceApp, IInitializable
	{
		/// <summary>
		/// Returns null when the current Application is not an App.
		/// </summary>
		internal static App Instance
		{
			get { return Current as App; }
		}

		internal static MainWindow MainWnd
		{
			get
			{
				return Instance.MainWindow as MainWindow;
			}
		}

		/// <summary>
		/// Channel to the agent. OnStartup sets the tool state On only after the window is shown,
		/// and OnExit sets it Off before the base shutdown runs.
		/// </summary>
		Client _agentChannel = new Client(new ToolIdentity("ConvertAudio"));

		private static ConvertAudioPrefs _prefs = new ConvertAudioPrefs();
		public static ConvertAudioPrefs Prefs
		{
			get { return _prefs; }
		}

		public App()
		{ }

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// Stops before any window is created when the license check has already shut the tool
			// down.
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

			// Lets the agent close the tool: the handler calls ForceClose on the main window if
			// one exists.
			_agentChannel.OnExitFromTool += (s) =>
			{
				if (MainWnd != null) MainWnd.ForceClose();
			};

			CEP.log(CEP.ACTION_LAUNCH, new CEPDictionary()
			{
				{ "Type", _launchType },
				{ "TrialExpired", LicenseManager.License.IsTrialExpired() }
			});

			// Run blocks until the application exits, so the quit event is logged only after
			// shutdown.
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
			// The iTunes notification relaunches the tool: its button plays the file in iTunes,
			// its toast shows it there.
			int i = System.Array.IndexOf(args, "--notification-action");
			if (i >= 0 && i + 1 < args.Length)
				iTunes.Instance.playFileiniTunes(args[i + 1]);
			i = System.Array.IndexOf(args, "--notification-toast");
			if (i >= 0 && i + 1 < args.Length)
				iTunes.Instance.revealTrack(args[i + 1]);

			PanelTypes panelId = PanelTypes.Undefined;
			// --about takes priority: when both flags are given only the About panel is chosen,
			// and with neither flag the panel stays Undefined.
			if (args.Contains("--about"))
			{
				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "About" } });
				panelId = PanelTypes.About;
			}
			else if (args.Contains("--prefs"))
			{
				panelId = PanelTypes.Preferences;

				CEP.log(CEP.ACTION_OPEN_WINDOW, new CEPDictionary() { { "Window", "Preferences" } });
			}
			// The window is built once and reused on later calls, so a later launch only switches
			// the panel and brings the window forward.
			if (MainWnd == null)
			{
				MainWindow = new MainWindow(panelId) { ShowActivated = true };
			}
			MainWnd.showPanel(panelId);

			MainWindow.Show();
			MainWnd.restoreAndActivate();
		}

		private void createMainWindow(PanelTypes panelId = PanelTypes.Undefined)
		{
			if (MainWnd == null)
			{
				MainWindow = new MainWindow(panelId);
				MainWindow.ShowActivated = true;
			}
			else MainWnd.showPanel(panelId);

			MainWindow.Show();
			MainWnd.restoreAndActivate();
		}

		private bool closeOnLicenseExpired()
		{
			if (!LicenseManager.canContinueWork())
			{
				// Closes the main window, if there is one, before the license manager finishes the
				// tool; callers return early whenever this reports true.
				MainWnd?.ForceClose();

				LicenseManager.finishOnLicenseError();
				return true;
			}
			return false;
		}

		internal void sendProgressToAgent(double progress)
		{
			Image img = FindResource("backImage") as Image;
			// Draws the progress onto the backImage resource at size 96 with a white brush, then
			// sends the result to the agent as a TIFF image packet.
			var prepared = Utils.prepareProgressImage(MainWnd, img.Source, progress, 96, System.Windows.Media.Brushes.White);
			ImagePacket packet = new ImagePacket();
			packet.asTiff(prepared);
			_agentChannel.sendCommand(packet);
		}
	}
}
