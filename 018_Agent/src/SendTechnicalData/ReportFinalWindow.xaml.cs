/*
 * Shows the outcome of a problem report. It fills two text blocks from the report's result message
 * using two different localized templates. The user can copy that message to the clipboard, which
 * raises a notification, open the help center or the logo link, or close. Closing through
 * forceClose raises SendReportFinished before the base close, so listeners learn the window is
 * done. showReportResults must run before the copy button is used, because copying reads the
 * stored report.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Agent.Properties;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace Agent.SendTechnicalData
{
	public partial class ReportFinalWindow : AgentAuxWindow
	{
		private ProblemReport _report;

		internal event Action SendReportFinished;

		public ReportFinalWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stores the report for the copy and notification steps, which read its message again
		/// later; the window is shown only after both texts are set.
		/// </summary>
		internal void showReportResults(ProblemReport report)
		{
			_report = report;
			_importantPart.Text = string.Format(Strings.reportFinalImportant, report.Result.Message);
			_infoPart.Text = string.Format(Strings.reportFinalInfo, report.Result.Message);
			Show();
		}

		private void helpCenterClick(object sender, RoutedEventArgs e)
		{
			var helpUri = new Uri(Links.HelpCenterAddress);
			Process.Start(helpUri.AbsoluteUri);
		}

		private void copyReportClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Any clipboard hold is released before Clipboard.SetDataObject opens it. A
				// failure in either call lands in the catch, which logs the exception and shows a
				// modal error box instead of the notification.
				Win32Api.CloseClipboard();
				Clipboard.SetDataObject(_report.Result.Message);
				showNotification();
			}
			catch (Exception exc)
			{
				Logging.PTLog("Error while copy data to clipboard {0}", exc);
				MsgBox.showModal(Strings.copyReportError, Strings.reportDetailsTitle, MsgBoxButton.OK,
								 MsgBoxImage.Error);
			}
		}

		private void showNotification()
		{
			new ToolboxCommon.Notifications.Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico")
			{
				Title = Strings.reportDetailsTitle,
				InformativeText = string.Format(Strings.probRepIdCopied, _report.Result.Message)
			}.show();
		}

		private void closeClick(object sender, RoutedEventArgs e)
		{
			forceClose();
		}

		public override void forceClose()
		{
			// The delegate is copied to a local so that an unsubscribe between the null check and
			// the call cannot produce a null invocation.
			var send = SendReportFinished;
			if (send != null) send();
			base.forceClose();
		}

		void image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start(Links.ElratixLogoUrl);
			e.Handled = true;
		}
	}
}
