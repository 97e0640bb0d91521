/*
 * Shows one of two error states. setToolData shows the forbidden-tool error with the tool's image
 * and name, a back button and an optional learn-more link. showReinstallNeeded hides that error,
 * shows the reinstall message and removes the back button. The link buttons open URLs with
 * Process.Start and log any failure instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace Agent
{
	public partial class ToolboxErrorsPanel : Views.ViewPanel
	{
		public ToolboxErrorsPanel()
		{
			InitializeComponent();
		}

		public override LicensePanels PanelType { get { return LicensePanels.Errors; } }

		internal void setToolData(ToolInfo tool, bool showLearnMore = false)
		{
			_title.IsBackButtonVisible = true;
			_forbiddenErrors.Visibility = Visibility.Visible;
			_reinstallErrors.Visibility = Visibility.Collapsed;
			mainWindowImage.Source = tool.Image;
			_toolName.Text = tool.toolName;
			_learnMore.Visibility = showLearnMore ? Visibility.Visible : Visibility.Collapsed;
		}

		internal void showReinstallNeeded()
		{
			_title.IsBackButtonVisible = false;
			_forbiddenErrors.Visibility = Visibility.Collapsed;
			_reinstallErrors.Visibility = Visibility.Visible;
		}

		private void downloadButtonClick(object sender, RoutedEventArgs e)
		{
			openLink(Links.ElratixLastInstallerUrl);
		}

		private void moreInfoClick(object sender, RoutedEventArgs e)
		{
			openLink(Links.ElratixReinstallInfoUrl);
		}

		/// <summary>
		/// Any exception from Process.Start, such as when no handler can open the URL, is logged
		/// and does not reach the click handler.
		/// </summary>
		private void openLink(string url)
		{
			try
			{
				Process.Start(url);
			}
			catch (Exception ex)
			{
				Logging.PTLog("Can't open link {0}", ex);
			}
		}

		private void learnMoreClick(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start(Links.PacksLearnMoreUrl);
			}
			catch (Exception ex)
			{
				Logging.PTLog("Can't open learn more link {0}", ex);
			}
		}

		private void backButtonClick()
		{
		}
	}

}
