/*
 * Checks the pure parts of the network usage tool: ChannelId text and ordering, the per-day
 * history file and its CSV export, the byte-count and speed texts, and the command slot the
 * observer reads. The constructor points HistoryManager.HistoryFile at a fresh temp folder.
 * Dispose restores the old path and deletes the folder, so the history test starts from an empty
 * file and leaves the real one alone. Private members are reached by reflection. A second class
 * shares the "Agent pipe" collection with the agent tests, so xUnit never runs them in parallel;
 * it checks that the pipe Client gives up quickly while no Server listens and gets an answer once
 * one does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using NetworkUsage;
using ToolboxCommon;
using ToolboxCommon.Communication;
using Xunit;

namespace Toolbox.Tests
{
    public class NetworkUsageTests : IDisposable
    {
        static readonly Guid A = new Guid("11111111-2222-3333-4444-555555555555");
        static readonly Guid N = new Guid("aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee");

        readonly string _dir = Path.Combine(Path.GetTempPath(), "NetworkUsageTest_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The field initializer runs before the constructor body, so this holds the path from
        /// before the test, which Dispose puts back.
        /// </summary>
        readonly string _oldHistory = HistoryManager.HistoryFile;

        public NetworkUsageTests() => HistoryManager.HistoryFile = Path.Combine(_dir, "history.xml");

        public void Dispose()
        {
            HistoryManager.HistoryFile = _oldHistory;
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void ChannelId_RoundTripsAndOrdersByAdapterFirst()
        {
            var id = new ChannelId(A, N);
            // The text form is both GUIDs in braces joined by a hyphen. Malformed text does not
            // throw: a single GUID, or null, yields a ChannelId of two Guid.Empty values.
            Assert.Equal("{" + A + "}-{" + N + "}", id.ToString());
            Assert.Equal(id, ChannelId.fromString(id.ToString()));
            Assert.Equal(new ChannelId(Guid.Empty, Guid.Empty), ChannelId.fromString("{" + A + "}"));
            Assert.Equal(new ChannelId(Guid.Empty, Guid.Empty), ChannelId.fromString(null));

            // Swapping the parts gives a different id with the same hash, so the hash ignores
            // order. CompareTo orders by the first GUID and then by the second, and returns 1
            // against any object that is not a ChannelId.
            var swapped = new ChannelId(N, A);
            Assert.NotEqual(id, swapped);
            Assert.Equal(id.GetHashCode(), swapped.GetHashCode());
            Assert.True(id.CompareTo(new ChannelId(N, Guid.Empty)) < 0);
            Assert.True(new ChannelId(A, A).CompareTo(id) < 0);
            Assert.Equal(1, id.CompareTo("x"));
        }

        static NetworkChannelInfo channel(string name, ulong sent, ulong received, DateTime tm)
        {
            // The description holds a comma and quotes, so the CSV export has to quote the field
            // and double the quotes.
            var entry = new NetworkInfoEntry { ID = new ChannelId(A, N).ToString(), Name = name, Description = "d, \"1\"", Sent = sent, Received = received, Type = NetworkChannelType.Wifi };
            return NetworkChannelInfo.fromInfoEntry(entry, tm);
        }

        [Fact]
        public void History_KeepsEachDayAcrossADayChangeAndExportsCsv()
        {
            // day1 is one minute before midnight and day2 one minute after, so the two saves fall
            // on different calendar days.
            var day1 = new DateTime(2026, 3, 1, 23, 59, 0);
            var day2 = day1.AddMinutes(2);

            var today = HistoryManager.getWorkingEntryForDay(day1);
            Assert.Empty(today.Entries);
            HistoryManager.updateEntries(today, new List<NetworkChannelInfo> { channel("Home", 100, 2000, day1) });
            // Saved again later the same day: the day's entry is replaced, not added.
            HistoryManager.updateEntries(today, new List<NetworkChannelInfo> { channel("Home", 150, 2500, day1) });

            // A new day starts with no entries even though the day before has some.
            var next = HistoryManager.getWorkingEntryForDay(day2);
            Assert.Empty(next.Entries);
            HistoryManager.updateEntries(next, new List<NetworkChannelInfo> { channel("Office", 7, 8, day2) });

            // Asking with day1's date returns that day's single entry, which holds the second
            // save's 150 and 2500.
            var back = HistoryManager.getWorkingEntryForDay(day1.Date);
            var restored = NetworkChannelInfo.fromInfoEntry(Assert.Single(back.Entries), day1);
            Assert.Equal(new ChannelId(A, N), restored.Id);
            Assert.Equal(150UL, restored.Sent);
            Assert.Equal(2500UL, restored.Received);
            Assert.Equal(NetworkChannelType.Wifi, restored.Type);

            var csv = Path.Combine(_dir, "export.csv");
            HistoryManager.exportData(csv);
            // Each text field is quoted with its inner quotes doubled, Sent and Received are plain
            // numbers, and there is one row per day in date order.
            Assert.Equal(new[] {
                "Date,Network,Description,Type,Sent,Received",
                "2026-03-01,\"Home\",\"d, \"\"1\"\"\",Wifi,150,2500",
                "2026-03-02,\"Office\",\"d, \"\"1\"\"\",Wifi,7,8" }, File.ReadAllLines(csv));
        }

        [Fact]
        public void AmountText_Uses1000BasedUnits()
        {
            var inv = CultureInfo.InvariantCulture;
            // Units step by 1000: 999 stays in bytes, 1000 is 1.0 KB and 1500000 is 1.5 MB, while
            // the GB value is shown with two decimals.
            Assert.Equal("999.0 B", Observer.amountToString(999, inv));
            Assert.Equal("1.0 KB", Observer.amountToString(1000, inv));
            Assert.Equal("1.5 MB", Observer.amountToString(1500000, inv));
            Assert.Equal("2.00 GB", Observer.amountToString(2000000000, inv));
        }

        [Fact]
        public void SpeedText_ForTheAgentIcon_DropsTheDecimals()
        {
            // speedToString reads NUApp.Prefs (a WPF application); the whole-value rule that the
            // agent's icon uses runs here.
            var whole = typeof(Observer).Assembly.GetType("NetworkUsage.SpeedViewManager").GetMethod("getWholeValue", BindingFlags.NonPublic | BindingFlags.Static);
            // The decimals are cut from the number and the unit is kept; a text with no number
            // comes back unchanged.
            Assert.Equal("12 MB/s", whole.Invoke(null, new object[] { "12.34 MB/s" }));
            Assert.Equal("0 kbit/s", whole.Invoke(null, new object[] { "0.0 kbit/s" }));
            Assert.Equal("KB/s", whole.Invoke(null, new object[] { "KB/s" }));
        }

        [Fact]
        public void Commands_TickDoesNotReplaceAPendingReset()
        {
            // sendCommand and the Command property are static, so a value left by one call carries
            // over to the next, and reading Command clears it back to None.
            var t = typeof(Observer);
            var commands = t.GetNestedType("Commands", BindingFlags.NonPublic);
            var send = t.GetMethod("sendCommand", BindingFlags.NonPublic | BindingFlags.Static);
            var take = t.GetProperty("Command", BindingFlags.NonPublic | BindingFlags.Static);
            object cmd(string name) => Enum.Parse(commands, name);

            // Trace: Reset is pending and a Tick does not replace it, so the first read gives
            // Reset and the second gives None. ExportData does replace a pending Tick.
            send.Invoke(null, new[] { cmd("ResetTodayData") });
            send.Invoke(null, new[] { cmd("Tick") });
            Assert.Equal(cmd("ResetTodayData"), take.GetValue(null));
            Assert.Equal(cmd("None"), take.GetValue(null));
            send.Invoke(null, new[] { cmd("Tick") });
            send.Invoke(null, new[] { cmd("ExportData") });
            Assert.Equal(cmd("ExportData"), take.GetValue(null));
        }
    }

    /// <summary>
    /// The speed image goes to the agent each second on the UI thread: without the agent, only
    /// the first send waits out the connect timeout, and sending starts again once it listens.
    /// </summary>
    [Collection("Agent pipe")]
    public class NetworkUsageAgentChannelTests
    {
        [Fact]
        public void WithoutTheAgent_SendsReturnAtOnce_UntilItListens()
        {
            // With nothing behind the pipe the first send returns null; the second must also
            // return null, and in under 500 ms.
            var channel = new Client(new ToolIdentity("NetworkUsage"));
            Assert.Null(channel.sendCommand(new ChangeStatePacket(ToolStates.On)));
            var sw = Stopwatch.StartNew();
            Assert.Null(channel.sendCommand(new ChangeStatePacket(ToolStates.On)));
            Assert.True(sw.ElapsedMilliseconds < 500);

            // The server answers every packet with ActivatePacket(true).
            var server = new Server();
            server.DataReceived += p => new ActivatePacket(true);
            server.run();
            try
            {
                PacketBase answer = null;
                // Tries again every 100 ms, up to 50 times, until the started server answers.
                for (var i = 0; i < 50 && answer == null; i++, Thread.Sleep(100))
                    answer = channel.sendCommand(new ChangeStatePacket(ToolStates.On));
                Assert.IsType<ActivatePacket>(answer);
            }
            finally
            {
                // Stops the server and drains its last pipe instance, so the next test in the
                // collection does not connect to it.
                SyreVexTests.StopAndWait(server);
            }
        }
    }
}
