/*
 * Packages the XML reports written by CEP.logGrab and uploads them on a schedule stored in
 * CEP.Prefs.CEPSyncDate. init arms a static DispatcherTimer from that date. Each tick refreshes
 * license info and calls sendCEP, which either skips and advances the date, or runs sendCepAsync
 * on a thread-pool task. sendCepAsync uploads each report through archiveReport, then
 * sendReportComplete restarts the timer at four days. License type changes, the installer's
 * last-report flag and a command-line switch force a send regardless of the user setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent
{
  internal static class CEPGrab
  {
    /// <summary>
    /// Shared by init and sendReportComplete. After each attempt that reaches sendReportComplete,
    /// its interval is reset to CEPFireInterval.
    /// </summary>
    private static DispatcherTimer timer = new DispatcherTimer();
    private static readonly TimeSpan CEPFireInterval = TimeSpan.FromDays(4);

    internal static void init()
    {
      try
      {
        DateTime syncDate = CEP.Prefs.CEPSyncDate;

        LicenseManager.LicenseTypeChanged += LicenseManager_LicenseTypeChanged;

        timer.Tick += timerTick;
        // The stored date has passed. A real stored date means a send is overdue, so one runs now.
        // DateTime.MinValue means no date was ever stored, so the first send is scheduled four
        // days out instead of firing on first launch.
        if(syncDate <  DateTime.UtcNow)
        {
          timer.Interval = CEPFireInterval;
          if(syncDate != DateTime.MinValue)
          {
            timerTick(timer, null);
          }
          else
          {
            setupNextCepDate();
          }
        }
        else
        {
          // The stored date is in the future, so the timer fires when it arrives, but never later
          // than four days. For example, a date ten days ahead gives a four-day interval, and
          // setupNextCepDate then rewrites the stored date to now plus four days.
          TimeSpan delta = syncDate - DateTime.UtcNow;
          if(delta > CEPFireInterval)
            delta = CEPFireInterval;

          timer.Interval = delta;

          setupNextCepDate();
        }

        // An exception anywhere above lands in the catch and skips this start, so this run gets no
        // periodic send.
        timer.Start();
      }
      catch
      {
        Logging.PTLog("Failed read/write stored sync date");
      }
    }

    /// <summary>
    /// Keeps a stored date that lies within the next four days. It replaces the date with now plus
    /// four days only when the date is already past or further away than that.
    /// </summary>
    private static void setupNextCepDate()
    {
      DateTime newDate = DateTime.UtcNow + CEPFireInterval;
      if(CEP.Prefs.CEPSyncDate > newDate
        || CEP.Prefs.CEPSyncDate < DateTime.UtcNow)
        CEP.Prefs.CEPSyncDate = newDate;
    }

    private static void timerTick(object sender, EventArgs e)
    {
      LicenseManager.createLicenseInfo();
      sendCEP(false);
    }

    private static void LicenseManager_LicenseTypeChanged()
    {
      sendCEP(true);
    }

    /// <summary>
    /// forceSend bypasses the SendCEPLogs setting. When sending, the work and the callback run on a
    /// thread-pool task. When skipping, the stored date still advances and the callback runs
    /// synchronously on the caller's thread.
    /// </summary>
    internal static void sendCEP(bool forceSend, Action onCompleteCallback = null)
    {
      if(forceSend || CEP.Prefs.SendCEPLogs)
      {
        System.Threading.Tasks.Task.Run(() =>
        {
          sendCepAsync(onCompleteCallback);
        });
      }
      else
      {
        setupNextCepDate();
        if(onCompleteCallback != null)
          onCompleteCallback();
      }
    }
    
    private static void sendCepAsync(Action onCompleteCallback = null)
    {
      string filesDir = string.Empty;
      try
      {
        if(CEP.LicenseInfoData == null)
          CEP.extractLicenseInfoAndData();
      
        filesDir = CEP.logGrab(CEP.LicenseInfoData);
      }
      catch(Exception ex)
      {
        Logging.PTLog("Unable to load License data for CEP:", ex.Message);
      }
      string filemask = "toolbox_report*.xml";

      // Results are combined with &=, so every file is attempted even after one fails. With no
      // matching files, success stays true and the schedule advances.
      bool success = true;
      foreach(string fi in Directory.EnumerateFiles(filesDir, filemask, SearchOption.TopDirectoryOnly))
      {
        success &= archiveReport(fi);
      }

      sendReportComplete(success);

      if(onCompleteCallback != null)
        onCompleteCallback();
    }

    private static void sendReportComplete(bool result)
    {
      if (result)
      {
        Logging.PTLog("CEP Report has been sent successfully");
        setupNextCepDate();
      }
      else
      {
        Logging.PTLog("Unable to send CEP report");
      }
      
      // Runs after success and failure alike: cached license JSON is reset and the timer restarts
      // with a full four-day interval.
      CEP.resetLicenseJsonData();
      timer.Stop();
      timer.Interval = CEPFireInterval;
      timer.Start();
    }

    private static bool archiveReport(string fi)
    {
      string xml_only = null;
      string tar_file = null;
      string tar_file_ext = null;
      string tmpDir = null;
      try
      {
        tmpDir = FileUtils.getTempDir();
        string sevenZipPath = Path.Combine(Utils.getInstallLocation(), "7z.exe");
        string filename = "Report.tar.gz";
        xml_only = Path.Combine(tmpDir, "Report.xml");
        System.IO.File.Copy(fi, xml_only);
        // compress

        tar_file = Path.Combine(tmpDir, "Report.tar");
        // 7z runs twice. The first pass wraps Report.xml in a tar, and the second gzips that tar
        // into Report.tar.gz. Quoting keeps paths with spaces intact, and WaitForExit makes each
        // step finish before the next reads its output.
        Process tar_proc = new Process
        {
          StartInfo = new ProcessStartInfo
          {
            FileName = sevenZipPath,
            Arguments = @"a -ttar """ + tar_file + @""" """ + xml_only + @"""",
            CreateNoWindow = true,
            UseShellExecute = false
          }
        };
        tar_proc.Start();
        tar_proc.WaitForExit();

        tar_file_ext = Path.Combine(tmpDir, filename);
        tar_proc = new Process
        {
          StartInfo = new ProcessStartInfo
          {
            FileName = sevenZipPath,
            Arguments = @"a -tgzip """ + tar_file_ext + @""" """ + tar_file + @"""",
            CreateNoWindow = true,
            UseShellExecute = false
          }
        };
        tar_proc.Start();
        tar_proc.WaitForExit();

        using(WebClient client = new WebClient())
        {
          byte[] serverResponse = client.UploadFile(Links.CEPUrl, tar_file_ext);
          string responseText = System.Text.Encoding.UTF8.GetString(serverResponse);
          Logging.PTLogExt("CEP sent response: " + responseText);
          // Only a reply starting with status=OK deletes the source report. Any other reply leaves
          // the report on disk for a later attempt and returns false.
          if(responseText.StartsWith("status=OK"))
          {
            FileUtils.safeDelete(fi);
            return true;
          }
        }
      }
      catch(Exception e1)
      {
        Logging.PTLog("CEP sent failed: " + e1.Message);
      }
      finally
      {
        // Cleanup runs whether the upload succeeded, was rejected or threw. A path not yet
        // assigned when a step failed is still null here.
        FileUtils.safeDelete(xml_only);
        FileUtils.safeDelete(tar_file);
        FileUtils.safeDelete(tar_file_ext);
        FileUtils.safeDelete(tmpDir, true);
      }

      return false;
    }

    internal static void checkLastCEPCondition()
    {
      // Acts when the installer asked for a final report while logging is off. A farewell event is
      // logged and a forced send is queued. The flag is then cleared at once, before the
      // asynchronous send finishes, so later launches do not repeat this.
      if(CEP.Prefs.SendLastCEP && !CEP.Prefs.SendCEPLogs)
      {
        CEP.logFarewell(CEP.ACTION_CEPDISABLED, new CEPDictionary() { { "Type", "FromInstaller" } });
        Logging.PTLog("CEP reports have been disabled from installer");
        sendCEP(true);
        CEP.Prefs.SendLastCEP = false;
      }
    }

    internal static void processCommandLineParams(string[] args)
    {
      // The command line can request a forced send. License info is refreshed first, as in
      // timerTick.
      if(args.Contains(App.cepSendParam))
      {
        LicenseManager.createLicenseInfo();
        sendCEP(true);
      }
    }
  }
}
