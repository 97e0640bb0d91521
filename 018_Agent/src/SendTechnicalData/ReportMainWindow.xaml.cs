/*
 * Runs report data collection or sending on a background thread while this window shows progress.
 * On success the worker marshals to the dispatcher and calls finishThreadWithResult, which clears
 * the thread field, closes the window and raises ActionFinished with Completed and the report.
 * Cancel and forceClose abort a running thread and raise ActionFinished with Canceled and a null
 * report. _processingThread is the state both sides share: the worker reports Completed only while
 * it is still non-null.
 */
using System;
using System.Threading;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent.SendTechnicalData
{
	public partial class ReportMainWindow : AgentAuxWindow
	{
		/// <summary>
		/// MainLabel defaults to the localized techDataGenerated text until a caller sets it.
		/// </summary>
		private static readonly DependencyProperty mainLabelProp = DependencyProperty.Register(
			"MainLabel",
			typeof(string),
			typeof(ReportMainWindow),
			new PropertyMetadata(Properties.Strings.techDataGenerated));

		private Thread _processingThread;

		internal ReportAction Action { get; private set; }

		internal event Action<ReportPrepareResult, ProblemReport> ActionFinished;

		public ReportMainWindow()
		{
			InitializeComponent();
		}

		#region Public methods

		/// <summary>
		/// License info is created before the worker starts; automatic reports collect silently,
		/// without the window ever being shown.
		/// </summary>
		internal void collectData(ProblemReport report)
		{
			LicenseManager.createLicenseInfo();
			processAction(() => collectDataLoop(report), report.ReportType == ProblemReport.Type.Automatic);
		}

		internal void sendReport(ProblemReport report, string comment, bool sendScreenshot)
		{
			processAction(() => sendReportLoop(report, comment, sendScreenshot), false);
		}

		#endregion // Public methods

		#region Private methods

		/// <summary>
		/// The thread is started before Show, so for a hidden action no window appears and the only
		/// signal is ActionFinished.
		/// </summary>
		private void processAction(ThreadStart action, bool hiddenAction)
		{
			Action = ReportAction.CollectData;
			_processingThread = new Thread(action);
			_processingThread.Start();
			if (!hiddenAction) Show();
		}

		private void collectDataLoop(ProblemReport report)
		{
			report.collectDataLoop();
			// A null field means forceClose has already taken over and reported Canceled, so no
			// Completed result is posted.
			if (_processingThread != null)
			{
				Utils.execInDispatcher(() =>
				{
					finishThreadWithResult(ReportPrepareResult.Completed, report);
				});
			}
		}

		private void sendReportLoop(ProblemReport report, string comment, bool sendScreenshot)
		{
			try
			{
				report.sendTechnicalData(comment, sendScreenshot);
				if (_processingThread != null)
				{
					Utils.execInDispatcher(() =>
					{
						finishThreadWithResult(ReportPrepareResult.Completed, report);
					});
				}
			}
			catch (ThreadAbortException) {} // Ignore
		}

		/// <summary>
		/// Handlers receive the event after the window is closed, and receive a null report on
		/// cancellation.
		/// </summary>
		private void finishThreadWithResult(ReportPrepareResult collectResult, ProblemReport report)
		{
			_processingThread = null;
			acceptClose();
			Close();
			if (ActionFinished != null) ActionFinished(collectResult, report);
		}

		private void cancelButtonClick(object sender, RoutedEventArgs e)
		{
			ProblemReport.Cancel();
			forceClose();
		}

		/// <summary>
		/// The field is cleared before Abort so the worker's check sees null and never posts
		/// Completed. Canceled is reported even if no thread was running.
		/// </summary>
		public override void forceClose()
		{
			if (_processingThread != null)
			{
				Thread t = _processingThread;
				_processingThread = null;
				t.Abort();
			}
			finishThreadWithResult(ReportPrepareResult.Canceled, null);
		}

		#endregion // Private methods

		#region Dependency props

		public string MainLabel
		{
			get { return GetValue(mainLabelProp) as string; }
			set { SetValue(mainLabelProp, value); }
		}

		#endregion // Dependency props

		#region Nested types

		internal enum ReportAction
		{
			CollectData,
			SendReport,
		}

		#endregion // Nested types
	}
}
