/*
 * Hosts the converter's main panel (id 0) and an About panel, keeping the main panel's size in
 * preferences. That size is saved when leaving the main panel and on closing, then restored at
 * load and when switching back. Other panels get a fixed, non-resizable window. The first user
 * input after each activation is logged once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using ToolboxCommon;
using UnitConverter.Controls;
using UnitConverter.Properties;

namespace UnitConverter
{
	public partial class MainWindow : ToolMainWindow
	{
		/// <param name="panel">0 - MainPanel in normal mode;
		///                     1 - MainPanel in limited mode;
		///                     2 - About tool panel.</param>
		public MainWindow(int panel) : base(panel)
		{
			InitializeComponent();
			if (panel == 0)
			{
				// Restored again in MainWindow_Loaded after the panel is updated.
				restoreSize();
			}

			Loaded += MainWindow_Loaded;
		}

		void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (getCurrentPanelID() == 0)
			{
				MainPanel.showAdorners();
				MainPanel.update();
				MainPanel.InputBox.focusValueBox(true);
				restoreSize();
			}
		}

		void restoreSize()
		{
			// While true, onSizeChanged ignores events, so restoring the stored size does not
			// trigger MainPanel.updateOnResize.
			_resizing = true;
			// Manual sizing is needed so the assigned Height and Width are not overridden by
			// content size.
			SizeToContent = SizeToContent.Manual;
			Height = UCApp.Prefs.WindowHeight;
			Width  = UCApp.Prefs.WindowWidth;
			_resizing = false;
			Dispatcher.Invoke(UpdateLayout);
		}

		protected override void preparePanels(ToolPanelCollection panels)
		{
			panels.add(0, new MainPanel(),    FindResource("MainPanelBtn"),  FindResource("MainPanelSelBtn")); // normal mode

			panels.add(PanelTypes.About, new AboutPanel());
		}

		protected override void makeSizeToContentAfterSwitch(int panelIndex)
		{
			if (panelIndex == 0)
			{
				// use preferences to restore MainPanel dimensions instead of SizeToContent
				restoreSize();
				return;
			}
			base.makeSizeToContentAfterSwitch(panelIndex);
		}

		protected override bool beforeSwitchAnimation(int prev, int next)
		{
			if (prev == 0)
			{
				// Saved before leaving so that returning to the main panel can restore the same
				// size.
				UCApp.Prefs.WindowWidth = ActualWidth;
				UCApp.Prefs.WindowHeight = ActualHeight;
				MainPanel.hideAdorners();
				Width = 300;
			}
			else if (next == 0)
			{
				// Switching back to the main panel sets the current panel, restores the size and
				// runs the completion step directly, returning false instead of the base result.
				_currentPanel = next;
				restoreSize();
				heightAnimationCompleted();
				return false;
			}
			return base.beforeSwitchAnimation(prev, next);
		}

		protected override void heightAnimationCompleted()
		{
			base.heightAnimationCompleted();
			if (getPanelIdByIndex(_currentPanel) == 0)
			{
				ResizeMode = ResizeMode.CanResize;
				restoreSize();
				MainPanel.showAdorners();
				MainPanel.update();
			}
			else
			{
				ResizeMode = ResizeMode.NoResize;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (getCurrentPanelID() == 0)
			{
				UCApp.Prefs.WindowHeight = ActualHeight;
				UCApp.Prefs.WindowWidth = ActualWidth;
			}
		}

		#region CEP
		/// <summary>
		/// Reset on every activation, so ACTION_START is logged once per activation at the first
		/// input.
		/// </summary>
		bool _waitInput = true;
		internal void onUserInput()
		{
			if (_waitInput)
			{
				_waitInput = false;
				CEP.log(CEP.ACTION_START);
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			_waitInput = true;
		}
		#endregion

		bool _resizing = false;
		void onSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (_resizing)
			{
				return;
			}

			if (getCurrentPanelID() == 0)
			{
				MainPanel.updateOnResize();
			}
		}
	}
}
