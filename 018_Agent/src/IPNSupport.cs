/*
 * Schedules checks for in-product notifications (IPN) by launching the notification manager
 * process, and answers that manager's packets. A single DispatcherTimer is one-shot: each tick
 * stops it, and every path through performIpnCheck or canShowIpns arms it again. The next check
 * date persists through IPNPrefs. By default it falls on a random time between 10:00 and 12:00 the
 * following day, and a status packet or a trial license can pull it earlier. Command-line switches
 * trigger checks either at startup, after 20 seconds, or immediately when passed later.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using ToolboxCommon.Notifications;
using ShellApi = ToolboxCommon.ShellApi;

namespace Agent
{
  internal class IPNSupport
  {
    #region field_constants
    private static readonly TimeSpan AFTER_RUN_INTERVAL = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan SHORT_CHECK_INTERVAL = TimeSpan.FromHours(1);   // 1 hour
    private static readonly TimeSpan CHECK_BEGIN_TIME = TimeSpan.FromHours(10);      // 10 AM
    private static readonly TimeSpan CHECK_END_TIME = TimeSpan.FromHours(12);        // 12 PM 
    private static double LICENSE_ACTIVE_INTERVAL_DAYS = 7;
    private static readonly TimeSpan STARTUP_CMD_LINE_INTERVAL = TimeSpan.FromSeconds(20);
    #endregion
    /// <summary>
    /// Shared by every scheduling method. setTimerInterval is the single place that sets its
    /// interval and restarts it.
    /// </summary>
    private static DispatcherTimer _timer = new DispatcherTimer();

    internal static IPNPrefs Prefs { get; } = new IPNPrefs();

    internal static void init()
    {
      // Stopping first makes each tick a single shot. performIpnCheck decides the next interval.
      _timer.Tick += (s, e) =>
      {
        _timer.Stop();
        performIpnCheck(false);
      };

      LicenseManager.LicenseStateChanged += onLicenseStateChanged;

      // With no stored date, the first check is scheduled for tomorrow's window. Otherwise a tick
      // comes five minutes after start, and performIpnCheck then re-arms it for the remaining time
      // if the stored date is not yet due.
      if (string.IsNullOrEmpty(Prefs.NextIpnCheck))
      {
        setNextCheckRandomInterval();
      }
      else
      {
        setTimerInterval(AFTER_RUN_INTERVAL);
      }


      applyCmdLineArgs(Environment.GetCommandLineArgs(), true);

    }
    #region message_handling
    /// <summary>
    /// Fills only the values whose flags are set in the request; the rest keep their defaults.
    /// Requesting CanShowIpn calls canShowIpns, which can also reset the check timer.
    /// </summary>
    internal static PacketBase processGetInfo(GetIpnInfoPacket packet)
    {
      var reply = new IpnInfoValuesPacket();
      if (packet.Values.HasFlag(GetIpnInfoPacket.RequestValues.CanShowIpn))
      {
        reply.CanShowIpn = canShowIpns();
      }

      if (packet.Values.HasFlag(GetIpnInfoPacket.RequestValues.AppId))
      {
        reply.AppId = ShellApi.GetCurrentAppID();
      }

      if (packet.Values.HasFlag(GetIpnInfoPacket.RequestValues.Icon))
      {
        reply.IconPath = Notification.prepareIconInCache("pack://application:,,,/Images/appIcon.ico");
      }
            
      if(packet.Values.HasFlag(GetIpnInfoPacket.RequestValues.AppName))
      {
        reply.AppName = Properties.Strings.applicationName;
      }

      if(packet.Values.HasFlag(GetIpnInfoPacket.RequestValues.IsTrialState))
      {
        reply.IsInTrial = LicenseManager.License.IsTrial();
      }

      return reply;
    }

    /// <summary>
    /// The work is queued to the dispatcher and an empty reply returns at once, without waiting for
    /// onIpnStatusChange to run.
    /// </summary>
    internal static PacketBase processStatusChange(UpdateIpnInfoPacket packet)
    {
      Utils.execInDispatcher(() => { onIpnStatusChange(packet); });

      return new EmptyPacket();
    }

    private static void onIpnStatusChange(UpdateIpnInfoPacket packet)
    {
      Logging.LOGEXT($"IPN state received: {packet.Details}, Count={packet.Count}, Id={packet.Id}, NextDate={packet.NeedRecheck}, Error={packet.Error}");
      UpdateIpnInfoPacket.InfoDetails details = packet.Details;
      if (details.HasFlag(UpdateIpnInfoPacket.InfoDetails.IpnReceived))
      {
        // After an IPN is received with a non-negative count, the next check moves to tomorrow's
        // window. A server recheck time overrides that only if it is earlier and still in the
        // future. For example, if the window pick is tomorrow 10:37 and NeedRecheck is 18:00 today
        // local time, 18:00 is used. ToLocalTime matches the local DateTime.Now basis of the
        // stored date.
        if (packet.Count >= 0)
        {
          setNextCheckRandomInterval();

          if (packet.NeedRecheck != default(DateTime))
          {
            DateTime recheckDate = packet.NeedRecheck.ToLocalTime();
            if (recheckDate < Prefs.NextIpnCheckDate && recheckDate > DateTime.Now)
            {
              setNextCheckInterval(recheckDate);
            }
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// Picks a time on the next calendar day between CHECK_BEGIN_TIME and CHECK_END_TIME.
    /// NextDouble 0.25 × 120 minutes gives 30 minutes, so the check falls at 10:30 tomorrow.
    /// </summary>
    private static void setNextCheckRandomInterval()
    {
      DateTime nextDay = DateTime.Now.AddDays(1);
      DateTime nextDayDate = nextDay.Date;
      Random r = new Random();
      double randomInterval = r.NextDouble() * (CHECK_END_TIME - CHECK_BEGIN_TIME).TotalMinutes;
      TimeSpan nextDayTimeRandomized = CHECK_BEGIN_TIME + TimeSpan.FromMinutes(randomInterval);
      DateTime randomizedTime = nextDayDate + nextDayTimeRandomized;
      setNextCheckInterval(randomizedTime);
    }

    private static void setNextCheckInterval(DateTime dt)
    {
      Prefs.NextIpnCheckDate = dt;
      Logging.LOGEXT($"Selected next date to check IPN: {dt}");
      // The extra minute makes the tick land just after the stored date. performIpnCheck then
      // finds the date due instead of re-arming for a few seconds.
      setTimerInterval(Prefs.NextIpnCheckDate - DateTime.Now + TimeSpan.FromMinutes(1));
    }

    private static void performIpnCheck(bool forced)
    {
      DateTime now = DateTime.Now;
      // If a non-forced tick comes early by more than a minute, the timer is re-armed for the
      // remainder and nothing else happens.
      if (!forced && now < Prefs.NextIpnCheckDate)
      {
        TimeSpan til = Prefs.NextIpnCheckDate - now;
        if (til.TotalMinutes > 1)
        {
          setTimerInterval(til);
          return;
        }
      }

      // The hourly fallback is armed before the gates, so a skipped or failed check is retried.
      // canShowIpns or a later status packet may replace this interval.
      setTimerInterval(SHORT_CHECK_INTERVAL);

      if (!forced)
      {
        if (!canShowIpns())
        {
          return;
        }
      }

      string notmanpath = NotificationDefines.getNotificationManagerPath();
      string param = forced ? NotificationDefines.CmdLineArgs.CheckIPNForced : NotificationDefines.CmdLineArgs.CheckIPN;
      var p = Utils.executeProcess(notmanpath, param);
      Logging.LOGEXT($"Notification manager started: {p != null}, forced: {forced}");
    }

    private static bool canShowIpns()
    {
      // A signed-in account is required. Trial licenses, or licenses with no known activation
      // date, pass at once. Otherwise the license must be at least seven days old.
      if (!LicenseManager.Account.IsSignedIn())
      {
        Logging.LOGEXT($"No signed in account, skip IPN check");
        return false;
      }
      if (LicenseManager.License.IsTrial())
      {
        Logging.LOGEXT($"License is trial so perform IPN check");
        return true;
      }
      DateTime? dt = LicenseManager.License.GetActivationDate();
      if (dt == null)
      {
        Logging.LOGEXT($"Can't determine activation date, can be accepted as activated long ago, so perform IPN check");
        return true;
      }
      var interval = DateTime.UtcNow - dt.Value;
      if (interval.TotalDays >= LICENSE_ACTIVE_INTERVAL_DAYS)
      {
        Logging.LOGEXT($"License activated {(int)interval.TotalDays} days ago, perform IPN check");
        return true;
      }
      Logging.LOGEXT($"License activation interval is not enought: {interval}");
      // While the license is too new, the timer is set to the smaller of the time since activation
      // and one day. For example, activation 3 hours ago gives 3 hours, and activation 3 days ago
      // gives 1 day.
      TimeSpan chkInterval = TimeSpan.FromDays(1);
      setTimerInterval(interval < chkInterval ? interval : chkInterval);
      return false;
    }

    private static void setTimerInterval(TimeSpan interval)
    {
      _timer.Stop();
      // This caps the interval at about 24.8 days. Longer waits fall back to one day, and that
      // tick re-arms the timer for whatever time remains.
      if (interval.TotalMilliseconds >= int.MaxValue) // can't be more than int value
      {
        interval = TimeSpan.FromDays(1);
      }
      Logging.LOGEXT($"Set IPN check interval to {interval}");
      _timer.Interval = interval;
      _timer.Start();
    }

    #region cmdline
    internal static void checkCommandLine(string[] args)
    {
      applyCmdLineArgs(args, false);
    }

    private static void applyCmdLineArgs(string[] args, bool fromInit)
    {
      // The forced switch wins when both switches are present.
      bool force = args.Contains("--check-ipn-forced");
      if (force || args.Contains("--check-ipn"))
      {
        Logging.LOGEXT($"Perform check. Forced={force}");
        if (fromInit)
        {
          if (force)
          {
            // At startup a forced check runs once after 20 seconds, outside the timer. A plain
            // check only arms the timer for 20 seconds, and because that tick is non-forced it
            // still checks only if the stored date is due.
            Utils.performActionAfterTimeout((int)STARTUP_CMD_LINE_INTERVAL.TotalMilliseconds, () =>
            {
              performIpnCheck(true);
            });
          }
          else
          {
            setTimerInterval(STARTUP_CMD_LINE_INTERVAL);
          }
        }
        else
        {
          performIpnCheck(force);
        }
      }
    }
    #endregion

    #region license
    internal static void onLicenseStateChanged(ToolboxCommon.License.Result chResult)
    {
      // A trial license with a future check date has the date pulled to now, so the timer fires in
      // about one minute. Other license states leave the schedule unchanged.
      if (LicenseManager.License.IsTrial())
      {
        DateTime now = DateTime.Now;
        if (Prefs.NextIpnCheckDate > now)
        {
          setNextCheckInterval(now);
        }
      }
    }
    #endregion

    #region ipn_actions
    internal static PacketBase processIpnActions(IpnActionsPacket packet)
    {
      // As with status packets, the action runs later on the dispatcher and the caller gets an
      // empty reply immediately.
      Utils.execInDispatcher(() => { onIpnActions(packet); });

      return new EmptyPacket();
    }

    internal static void onIpnActions(IpnActionsPacket packet)
    {
      IpnActionsPacket.IpnActions actions = packet.Actions;
      if (actions.HasFlag(IpnActionsPacket.IpnActions.OpenAgentWindow))
      {
        App.MainWnd.showPanel();
        // The delayed refocus tests MainWnd for null because the window may be gone 500 ms later.
        Utils.performActionAfterTimeout(500, () => { App.MainWnd?.bringBackToFocus(); });
      }
    }
    #endregion
  }

  public class IPNPrefs : ToolPreferences
  {
    protected override string getRegKeyPath()
    {
      return NotificationDefines.IpnRegPath;
    }

    public string NextIpnCheck
    {
      get { return GetValue(NextIpnCheckProp) as string; }
      set { SetValue(NextIpnCheckProp, value); }
    }

    /// <summary>
    /// The check date is persisted as the NextIpnCheck string and converted on each read and write.
    /// </summary>
    public DateTime NextIpnCheckDate
    {
      get { return dateFromString(NextIpnCheck); }
      set { NextIpnCheck = stringFromDate(value); }
    }

    /// <summary>
    /// This is an instance field registering a dependency property named "NextIpnCheck" owned by
    /// IPNPrefs. GetValue and SetValue above use it as the key for the stored value.
    /// </summary>
    public DependencyProperty NextIpnCheckProp =
          DependencyProperty.Register("NextIpnCheck", typeof(string), typeof(IPNPrefs));
    internal IPNPrefs() : base()
    {
    }
  }
}
