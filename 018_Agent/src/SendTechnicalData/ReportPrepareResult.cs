/*
 * Outcome of preparing a report: completed, canceled or failed.
 */
namespace Agent.SendTechnicalData
{
	internal enum ReportPrepareResult
	{
		Completed,
		Canceled,
		Error,
	}
}
