/*
 * Tests the notification helper: tool toasts stored in the registry and read back, the
 * command-line arguments App.handleArgs dispatches, the stored display state of IPN notices, their
 * date-interval rules, and IPN creation and action serialisation. Tests that talk to the agent
 * start a real Server on the shared pipe name. The server records every packet it receives and
 * answers GetIpnInfoPacket with chosen values. StopAndWait ends it, so the next test in the "Agent
 * pipe" collection starts clean. State lives in the current user's registry, so the tests use
 * fixed ids in the 9000s, and settings they change are restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using SyreVex;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.Notifications;
using Xunit;
using Toast = WinRTWrappers.Notification;

namespace Toolbox.Tests
{
    /// <summary>
    /// A button action that counts its runs in a static field, so a test can see whether a click
    /// reached it; tests reset the count before use.
    /// </summary>
    public class ClickedAction : BaseButtonAction
    {
        public static int Runs;
        public override void execute() { Runs++; }
    }

    [Collection("Agent pipe")]
    public class SyreVexTests
    {
        /// <summary>
        /// The app properties each IPN is created with; AppName reappears on the resulting toast.
        /// </summary>
        static IpnInfoValuesPacket Props => new IpnInfoValuesPacket { AppName = "Toolbox", AppId = "app.id", IconPath = "icon.ico" };

        /// <summary>
        /// Builds an IPN with only an id, a title and the date strings of its interval.
        /// </summary>
        static IPNNotification Ipn(long id, params object[] interval) =>
            IPNNotification.create(new Dictionary<string, object> { { "id", id }, { "title", "T" }, { "interval", interval } }, Props);

        /// <summary>
        /// Reads the state stored for an id by building a throwaway IPN for it.
        /// </summary>
        static IPNNotification.States StateOf(long id) => Ipn(id).getStoredState().State;

        // Under Mono the accept that a stopped server's last pipe instance still waits in takes one more connection, which the
        // next test's client would reach: it is given empty ones until none is taken.
        internal static void StopAndWait(Server server)
        {
            // The server's main thread is joined for up to 5 seconds. Then up to ten empty
            // connections are made, each waiting 100 ms, and the method returns at the first
            // timeout, when no pipe instance is left.
            server.stop();
            ((Thread)typeof(Server).GetField("_mainThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(server)).Join(5000);
            for (int i = 0; i < 10; i++)
                using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", CommonDefines.DefaultCommChannel.addSidToName(), System.IO.Pipes.PipeDirection.InOut))
                {
                    try { pipe.Connect(100); }
                    catch (TimeoutException) { return; }
                }
        }

        [Fact]
        public void ToolToastIsReadBackByTheManagerAndItsClickRunsTheAction()
        {
            var sent = new Notification {
                AppID = "app", AppName = "Archive", Title = "Done", Subtitle = "s", InformativeText = "i", ActionButtonTitle = "Open",
                Sound = Audio.NoSound, Tag = "tag", ButtonAction = new ClickedAction(), ToastAction = new OpenFileAction("a.txt")
            };
            // putToRegistry returns the subkey name, and reading it back with fromRegistry deletes
            // that subkey.
            var key = sent.putToRegistry();
            var read = NotificationBase.fromRegistry(key);
            using (var parent = Registry.CurrentUser.OpenSubKey(NotificationDefines.RegistryPath))
                Assert.Null(parent.OpenSubKey(key));

            Assert.Equal(new[] { "app", "Archive", "Done", "s", "i", "Open", "tag" },
                new[] { read.AppID, read.AppName, read.Title, read.Subtitle, read.InformativeText, read.ActionButtonTitle, read.Tag });
            Assert.IsType<OpenFileAction>(read.ToastAction);
            var toast = new Win10Notification(read);
            // Win10Notification maps the stored Audio value to the toast's own and takes over the
            // title.
            Assert.Equal(Toast.Audio.NoSound, toast.Toast.Sound);
            Assert.Equal("Done", toast.Toast.Title);

            ClickedAction.Runs = 0;
            // A click on the action button runs ButtonAction exactly once.
            toast.onClicked(null, Toast.ClickType.ActionButton);
            Assert.Equal(1, ClickedAction.Runs);
            // An unknown sound name in the JSON falls back to Audio.Default.
            Assert.Equal(Audio.Default, NotificationBase.deserialize("{\"sd\":\"Loud\"}").Sound);
        }

        [Fact]
        public void ArgumentsReachTheirHandlers()
        {
            var received = new List<PacketBase>();
            var server = new Server();
            // Packets are added under a lock because the server receives them off the test thread;
            // a GetIpnInfoPacket is answered with CanShowIpn false.
            server.DataReceived += p => { lock (received) received.Add(p); return p is GetIpnInfoPacket ? new IpnInfoValuesPacket { CanShowIpn = false } : (PacketBase)new EmptyPacket(); };
            server.run();
            const string balloons = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
            try
            {
                // The check-IPN argument first asks the agent for ALL values and, told that no IPN
                // may be shown, sends nothing more.
                App.handleArgs(new[] { NotificationDefines.CmdLineArgs.CheckIPN });
                var ask = Assert.IsType<GetIpnInfoPacket>(Assert.Single(received));
                Assert.Equal(GetIpnInfoPacket.RequestValues.ALL, ask.Values);

                IPNNotification.storeState(9018, IPNNotification.States.Shown);
                var action = new JavaScriptSerializer().Serialize(new IPNAction(9018, null, false).serialize());
                // The activate URI carries the escaped JSON of an IPNAction for 9018. It moves the
                // stored state from Shown to Action and sends an IpnClicked update with that id.
                App.handleArgs(new[] { "toolbox-notify:activate?action=" + Uri.EscapeDataString(action) });
                Assert.Equal(IPNNotification.States.Action, StateOf(9018));
                var click = Assert.IsType<UpdateIpnInfoPacket>(received[1]);
                Assert.Equal(UpdateIpnInfoPacket.InfoDetails.IpnClicked, click.Details);
                Assert.Equal(9018, click.Id);

                // The test opens the same named event before TurnOff, so it can check without
                // waiting that the argument set it.
                using (var turnOff = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\ElratixToolbox_ContosoNotificationManagerTurnOffEvent"))
                {
                    App.handleArgs(new[] { NotificationDefines.CmdLineArgs.TurnOff });
                    Assert.True(turnOff.WaitOne(0));
                }

                // With notifications turned off the toast is read (and its key removed) but not shown.
                Registry.CurrentUser.CreateSubKey(balloons).SetValue("EnableBalloonTips", 0);
                // EnableBalloonTips set to 0 under the Explorer Advanced key turns notifications
                // off.
                Assert.False(NotificationsManager.IsNotificationsEnabled);
                var key = new Notification { Title = "t" }.putToRegistry();
                App.handleArgs(new[] { NotificationDefines.CmdLineArgs.FromReg, key });
                using (var parent = Registry.CurrentUser.OpenSubKey(NotificationDefines.RegistryPath))
                    Assert.Null(parent.OpenSubKey(key));
            }
            finally
            {
                StopAndWait(server);
                // The value is deleted rather than set, and the assert after the finally block
                // checks that notifications read as enabled again.
                Registry.CurrentUser.CreateSubKey(balloons).DeleteValue("EnableBalloonTips", false);
            }
            Assert.True(NotificationsManager.IsNotificationsEnabled);
        }

        [Fact]
        public void IpnCheckReadsTheListAndReportsItsCountAndRecheckDateToTheAgent()
        {
            var received = new List<PacketBase>();
            var server = new Server();
            server.DataReceived += p => { lock (received) received.Add(p); return p is GetIpnInfoPacket ? new IpnInfoValuesPacket { CanShowIpn = true } : (PacketBase)new EmptyPacket(); };
            // The list holds three notices: 9031, whose interval is over; 9032, which starts
            // tomorrow; and 9033, which is open now. Its file URI replaces Links.IpnListUrl for
            // the test, and the old value is restored afterwards.
            string past = App.dateToString(DateTime.Now.AddDays(-1)), future = App.dateToString(DateTime.Now.AddDays(1));
            var list = Path.GetTempFileName();
            File.WriteAllText(list, "[{\"id\":9031,\"interval\":[\"" + past + "\",\"" + past + "\"]},{\"id\":9032,\"interval\":[\"" + future + "\"]},"
                + "{\"id\":9033,\"interval\":[\"" + past + "\",\"" + future + "\"]}]");
            var url = typeof(Links).GetField(nameof(Links.IpnListUrl));
            var oldUrl = url.GetValue(null);
            url.SetValue(null, new Uri(list).AbsoluteUri);
            server.run();
            try
            {
                // The one due now was clicked before, so nothing is shown.
                IPNNotification.storeState(9033, IPNNotification.States.Action);
                App.handleArgs(new[] { NotificationDefines.CmdLineArgs.CheckIPN });
                // The last packet reports all 3 notices as received and a recheck at the start of
                // 9032, the notice still to come.
                var report = Assert.IsType<UpdateIpnInfoPacket>(received[received.Count - 1]);
                Assert.True(report.Details.HasFlag(UpdateIpnInfoPacket.InfoDetails.IpnReceived));
                Assert.Equal(3, report.Count);
                // Both dates are compared in UTC within a one-second tolerance.
                Assert.Equal(App.parseDate(future, out DateTime start) ? start.ToUniversalTime() : default, report.NeedRecheck.ToUniversalTime(), TimeSpan.FromSeconds(1));
            }
            finally
            {
                StopAndWait(server);
                url.SetValue(null, oldUrl);
                File.Delete(list);
            }
        }

        [Fact]
        public void StoredStateOnlyMovesForward()
        {
            // State only moves forward: after Action, Closed is ignored, and a notice in the
            // Action state cannot be shown again.
            var ipn = Ipn(9019);
            IPNNotification.storeState(9019, IPNNotification.States.None);
            Assert.True(ipn.canShow());
            ipn.updateStoredState(IPNNotification.States.Action);
            ipn.updateStoredState(IPNNotification.States.Closed);
            Assert.Equal(IPNNotification.States.Action, StateOf(9019));
            Assert.False(ipn.canShow());

            // Ids of 0 or below always read as None.
            IPNNotification.storeState(0, IPNNotification.States.Action);
            Assert.Equal(IPNNotification.States.None, StateOf(0));

            // The text form of StoredState carries the state and its change time, and the time
            // reads back within a second.
            var old = new IPNNotification.StoredState { State = IPNNotification.States.Shown, LastStateChanged = DateTime.Now.AddDays(-2) };
            var back = new IPNNotification.StoredState(old.ToString());
            Assert.Equal(old.State, back.State);
            Assert.Equal(old.LastStateChanged, back.LastStateChanged, TimeSpan.FromSeconds(1));

            // A repeatable pop-up comes back after its remind period, unless the user said not to.
            var popup = IPNNotification.create(new Dictionary<string, object> { { "id", 9020L }, { "notification_type", 2 }, { "remind_period", 1 } }, Props);
            // The pop-up's stored state is written straight to the registry as Shown two days ago,
            // older than its remind period of 1, so it may show again. ClosedDoNotShowAgain then
            // blocks it.
            Registry.CurrentUser.CreateSubKey(NotificationDefines.IpnRegPath).SetValue("9020", old.ToString());
            Assert.True(popup.canShow());
            popup.updateStoredState(IPNNotification.States.ClosedDoNotShowAgain);
            Assert.False(popup.canShow());
        }

        [Fact]
        public void IpnShowAndAddConditionsFollowItsInterval()
        {
            string past = App.dateToString(DateTime.Now.AddDays(-1)), future = App.dateToString(DateTime.Now.AddDays(1));
            DateTime? recheck;

            // An interval from yesterday to tomorrow both shows and adds. One starting tomorrow
            // does neither and gives its start as the recheck time. One that ended yesterday does
            // neither and gives no recheck. A start with no end shows.
            var open = Ipn(1, past, future);
            Assert.True(open.checkShowConditions());
            Assert.True(open.checkAddConditions(out recheck));

            var later = Ipn(1, future, App.dateToString(DateTime.Now.AddDays(2)));
            Assert.False(later.checkShowConditions());
            Assert.False(later.checkAddConditions(out recheck));
            Assert.Equal(later.StartTime, recheck);

            var over = Ipn(1, App.dateToString(DateTime.Now.AddDays(-2)), past);
            Assert.False(over.checkShowConditions());
            Assert.False(over.checkAddConditions(out recheck));
            Assert.Null(recheck);

            Assert.True(Ipn(1, past).checkShowConditions());
        }

        [Fact]
        public void CreateChoosesTheToastOrThePopup()
        {
            // notification_type 1 gives a system toast whose button action serialises btn as 1 and
            // whose AppName comes from the app properties. Type 2 gives a custom pop-up carrying
            // its url and width, which is not repeatable here.
            var toast = IPNNotification.create(new Dictionary<string, object> {
                { "id", 5L }, { "notification_type", 1 }, { "url", "https://a" }, { "custom_button_name", "Go" }, { "custom_button_url", "https://b" } }, Props);
            Assert.IsType<IPNSystemNotification>(toast);
            Assert.Equal("Go", toast.ActionButtonTitle);
            Assert.Equal("Toolbox", toast.AppName);
            Assert.Equal(1, Assert.IsType<IPNAction>(toast.ButtonAction).serialize()["btn"]);

            var popup = Assert.IsType<IPNCustomNotification>(IPNNotification.create(new Dictionary<string, object> {
                { "notification_type", 2 }, { "url", "https://a" }, { "width", 500 } }, Props));
            Assert.Equal("https://a", popup.Url);
            Assert.Equal(500, popup.Width);
            Assert.False(popup.IsRepeatable);
        }

        [Fact]
        public void IpnActionRoundTrip()
        {
            var json = new JavaScriptSerializer();
            // An IPNAction survives a JSON round trip, and fromDictionary picks the IPNAction
            // type. One deserialised from only btn 2 serialises oid as -1 and btn as 0.
            var sent = new IPNAction(7, "https://x", true).serialize();
            var vals = (IDictionary<string, object>)json.DeserializeObject(json.Serialize(sent));
            var back = Assert.IsType<IPNAction>(BaseButtonAction.fromDictionary(vals));
            Assert.Equal(sent, back.serialize());

            var bare = new IPNAction();
            bare.deserialize(new Dictionary<string, object> { { "btn", 2 } });
            Assert.Equal(-1L, bare.serialize()["oid"]);
            Assert.Equal(0, bare.serialize()["btn"]);
        }
    }
}
