/*
 * Gathers the report files and zips them, with the comment, the raw licence JSON and an optional
 * PNG of the primary screen, into TechnicalData.zip in a temp folder. The zip is then uploaded
 * with WebClient and the reply is parsed into Result. The cancel flag is static and shared by all
 * instances: collectDataLoop clears it, and pack and sendTechnicalData check it between files and
 * before the upload. Once the zip path is set, the folder holding it is handed to safeDelete
 * whether the send succeeded or not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Windows.Forms;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent.SendTechnicalData
{
	/// <summary>
	/// The technical-data report: the toolbox log, the usage (CEP) log and reports, the crash
	/// reports not sent yet and the licence info, packed in one zip (with the user's comment and,
	/// if asked, a screenshot) and uploaded to Links.ProblemReportUrl. The server answers
	/// "status=OK" and the report's ID, which Result.Message then holds.
	/// </summary>
	internal class ProblemReport
	{
		internal enum Type { Manual, Automatic }

		internal class ReportResult
		{
			internal bool IsSuccess;
			internal string Message;
		}

		private static volatile bool _cancelled;
		private readonly List<string> _files = new List<string>();
		private string _packPath;

		internal ProblemReport(Type type)
		{
			ReportType = type;
		}

		internal Type ReportType { get; }
		internal ReportResult Result { get; private set; } = new ReportResult();

		internal static void Cancel()
		{
			_cancelled = true;
		}

		/// <summary>
		/// The files the report takes, those of them that exist.
		/// </summary>
		internal static List<string> getReportFiles()
		{
			string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// The log, its gzip copy and the CEP log are listed unchecked; the final filter drops
			// the ones that don't exist.
			var files = new List<string> { Logging.PTLogFile, Logging.PTLogFile + ".gz", Path.Combine(localData, "prl_toolbox_ceplog.xml") };
			try
			{
				files.AddRange(Directory.GetFiles(localData, "toolbox_report*.xml"));
			}
			catch (IOException) { }
			files.AddRange(CrashReportsCollector.ReportsNotSent(out DateTime _));
			return files.FindAll(File.Exists);
		}

		internal void collectDataLoop()
		{
			_cancelled = false;
			_files.Clear();
			_files.AddRange(getReportFiles());
		}

		internal void sendTechnicalData(string comment, bool sendScreenshot)
		{
			// When nothing was collected beforehand, collection runs now. If still no file exists,
			// the zip holds only the comment and the licence.
			if (_files.Count == 0)
				collectDataLoop();
			try
			{
				_packPath = Path.Combine(FileUtils.getTempDir(), "TechnicalData.zip");
				pack(_packPath, comment, sendScreenshot ? takeScreenshot() : null);
				// A cancel during packing skips the upload and leaves Result unchanged; the
				// finally block still deletes the temp folder.
				if (_cancelled)
					return;
				using (var client = new WebClient())
				{
					string answer = Encoding.UTF8.GetString(client.UploadFile(Links.ProblemReportUrl, _packPath));
					Logging.PTLogExt("Problem report sent, response: " + answer);
					Result = parseAnswer(answer);
				}
			}
			catch (Exception ex)
			{
				Logging.PTLog("Problem report failed: {0}", ex.Message);
				// Any failure, upload included, becomes an unsuccessful result carrying the
				// exception's message.
				Result = new ReportResult { IsSuccess = false, Message = ex.Message };
			}
			finally
			{
				if (_packPath != null)
					FileUtils.safeDelete(Path.GetDirectoryName(_packPath), true, true);
			}
		}

		/// <summary>
		/// "status=OK" followed by the report's ID (e.g. "status=OK id=123") is a success.
		/// </summary>
		internal static ReportResult parseAnswer(string answer)
		{
			answer = (answer ?? "").Trim();
			bool ok = answer.StartsWith("status=OK");
			// On failure the whole trimmed reply is the message; a null reply gives an
			// unsuccessful result with an empty message.
			string id = ok ? answer.Substring("status=OK".Length).Trim().Replace("id=", "").Trim() : answer;
			return new ReportResult { IsSuccess = ok, Message = id };
		}

		private void pack(string zipPath, string comment, byte[] screenshot)
		{
			using (var zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
			{
				foreach (string file in _files)
				{
					// A cancel returns from inside the using, so the zip is closed with only the
					// files added so far, without comment or licence.
					if (_cancelled)
						return;
					try
					{
						// Sharing ReadWrite and Delete lets a file be read while another handle
						// still has it open for writing. A file that still can't be opened is
						// logged and skipped.
						using (var src = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
						using (var dst = zip.CreateEntry(Path.GetFileName(file)).Open())
							src.CopyTo(dst);
					}
					catch (IOException ex)
					{
						Logging.PTLog("Can't add {0} to the report: {1}", file, ex.Message);
					}
				}
				addText(zip, "comment.txt", comment ?? "");
				addText(zip, "license.json", LicenseManager.License.GetRawAsJson() ?? "");
				if (screenshot != null)
				{
					using (var dst = zip.CreateEntry("screenshot.png").Open())
						dst.Write(screenshot, 0, screenshot.Length);
				}
			}
		}

		private static void addText(ZipArchive zip, string name, string text)
		{
			using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8))
				writer.Write(text);
		}

		private static byte[] takeScreenshot()
		{
			var bounds = Screen.PrimaryScreen.Bounds;
			using (var bmp = new System.Drawing.Bitmap(bounds.Width, bounds.Height))
			using (var g = System.Drawing.Graphics.FromImage(bmp))
			using (var ms = new MemoryStream())
			{
				g.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
				bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				return ms.ToArray();
			}
		}
	}
}
