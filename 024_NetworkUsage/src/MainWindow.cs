/*
 * WPF window for the network usage tool, holding the networks panel plus preferences and about
 * panels, each sized for its panel. The close button only minimizes; actually closing the window
 * quits the application through NUApp. Network lists and title updates are forwarded to the
 * general panel. Speed values are rendered off screen into a 96×96 image and sent as a PNG packet
 * over the tool channel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolboxCommon;
using ToolboxCommon.Communication;
using NetworkUsage.Properties;

namespace NetworkUsage
{
	internal class MainWindow: ToolMainWindow
	{
		/// <summary>
		/// Used only by updateSpeedForAgent to render images, never added to a panel here.
		/// </summary>
		private ValuesRenderControl _speedRender = new ValuesRenderControl();
		private GeneralPanel _generalPanel = new GeneralPanel();

		private static readonly Size DEFAULT_SIZE = new Size(300, 467);

		internal const int NETWORKS_PANEL_ID = 1;

		internal IntPtr Handle { get; private set; }

		internal readonly static Size NETWORKS_PANEL_SIZE = new Size(430, 310);
		/// <summary>
		/// Opens on the networks panel by default, which gets its fixed larger size, while every
		/// other panel gets DEFAULT_SIZE.
		/// </summary>
		internal MainWindow(PanelTypes panel = (PanelTypes)NETWORKS_PANEL_ID): base(panel)
		{
			ShowActivated = true;

			Title = Strings.toolName;

			if (panel == (PanelTypes)NETWORKS_PANEL_ID)
			{
				Width = NETWORKS_PANEL_SIZE.Width;
				Height = NETWORKS_PANEL_SIZE.Height;
			}
			else
			{
				Width = DEFAULT_SIZE.Width;
				Height = DEFAULT_SIZE.Height;
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// Valid only once the native window exists, so Handle stays zero before this override
			// runs.
			Handle = (new WindowInteropHelper(this)).Handle;
			NUApp.initFloatingWindow();
		}

		protected override void closeButtonClick(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		protected override void preparePanels(ToolPanelCollection panels)
		{
			_ = Theme.Current.TopPanelSelectedBtnBrush;
			var resourceContentStyle = FindResource("MDLSymbolContent") as Style;
			var topLeftPanel = new TextBlock
				{Style = resourceContentStyle, Text = Observer.UpDownSign, Foreground = Theme.Current.Foreground};
			var topRightPanel = new TextBlock
				 { Style = resourceContentStyle, Text = Observer.UpDownSign, Foreground = Theme.Current.Foreground };
			// Registration order is networks, preferences, then about.
			panels.add(NETWORKS_PANEL_ID, _generalPanel, topLeftPanel, topRightPanel, Strings.toolName);
			panels.add(PanelTypes.Preferences, new PrefsPanel { DataContext = NUApp.Prefs });
			panels.add(PanelTypes.About, new AboutPanel());
		}

		internal void forceShow()
		{
			WindowState = WindowState.Normal;
			Show();
			Topmost = true;
			// Turning Topmost on briefly and off after 100 ms brings the window to the front
			// without leaving it above other windows.
			Utils.performActionAfterTimeout(100, ()=> this.Topmost = false);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			NUApp.quit();
		}

		/// <summary>
		/// Networks and preferences get fixed sizes: the index is set, heightAnimationCompleted is
		/// called directly, and false is returned. Any other panel only has its width fixed, and
		/// true is returned.
		/// </summary>
		protected override bool beforeSwitchAnimation(int prevIdx, int nextIdx)
		{
			var pid = getPanelIdByIndex(nextIdx);
			// Minimums are cleared first so a smaller target size is not clamped by the previous
			// panel's MinWidth.
			MinWidth = MinHeight = 0;
			if (pid == NETWORKS_PANEL_ID)
			{
				Width = NETWORKS_PANEL_SIZE.Width;
				Height = NETWORKS_PANEL_SIZE.Height;
			}
			else if (pid == (int)PanelTypes.Preferences)
			{
				Width = MinWidth = DEFAULT_SIZE.Width;
				Height = DEFAULT_SIZE.Height;
			}
			else
			{
				Width = MinWidth = DEFAULT_SIZE.Width;
				return true;
			}
			_currentPanel = nextIdx;
			heightAnimationCompleted();

			return false;
		}

		protected override void makeSizeToContentAfterSwitch(int panelIndex)
		{
			// The networks panel keeps its fixed size, so base sizing to content is skipped only
			// for it.
			if (getPanelIdByIndex(panelIndex) != NETWORKS_PANEL_ID)
				base.makeSizeToContentAfterSwitch(panelIndex);
		}

		internal void updateNetworks(NetworkChannelInfo[] networks)
		{
			_generalPanel.updateNetworks(networks);
		}

		internal void updateGeneralTitle(bool isResetClicked)
		{
			// Wrapped in Utils.execInDispatcher, unlike updateNetworks, which calls the panel
			// directly.
			Utils.execInDispatcher(() => { _generalPanel.updateGeneralTitle(isResetClicked); });
		}

		internal void updateSpeedForAgent(Measurement values)
		{
			// Used as both the pixel size and the DPI, so one layout unit equals one pixel in the
			// 96×96 bitmap.
			const int RES = 96;
			_speedRender.updateValues(values, false);
			// The control is measured and arranged by hand before rendering; without a layout pass
			// it has no size and would render nothing.
			_speedRender.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			_speedRender.Arrange(new Rect(new Point(), _speedRender.DesiredSize));
			RenderTargetBitmap speedVisual = new RenderTargetBitmap(RES, RES, RES, RES, PixelFormats.Pbgra32);
			speedVisual.Render(_speedRender);
			var packet = new ImagePacket();
			packet.asPng(speedVisual);
			NUApp.ToolChannel.sendCommand(packet);
		}
	}
}
