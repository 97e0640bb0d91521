using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Agent;
using Agent.SendTechnicalData;
using Microsoft.Win32;
using ToolboxCommon;
using Xunit;

namespace Toolbox.Tests
{
    // Most agent rules reach App, whose static AgentPreferences loads itself through
    // DependencyPropertyDescriptor, which Mono's WindowsBase does not implement, or build ToolPreferences or
    // License.Result, which need PresentationFramework: ToolsCenter (the tools, their cache, the recents),
    // search's filtering, the launch, App's and EntryPoint's handling of the arguments, the suggestion
    // pacing and next dates (ToolSupportCenter holds a SuggestionDialog; LicenseManager builds its
    // preferences), the IPN schedule (IPNSupport's preferences), the what's-new and updater JSON (read
    // inside their UserControls) and presentation mode's display memory (App.CommonPrefs). These are the
    // ones that run here.
    public class AgentTests
    {
        [Fact]
        public void ShortcutsStoreReadsAndWritesTheJsonForm()
        {
            var list = Shortcuts.load("[{\"K\":44,\"M\":6,\"T\":\"CaptureArea\"},{\"K\":45,\"T\":\"TelneMex\"},{\"M\":2,\"T\":\"NoKey\"},{\"K\":46}]");
            Assert.Equal(2, list.Count);
            Assert.Equal("CaptureArea", list[0].toolID);
            Assert.Equal(Key.A, list[0].key);
            Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, list[0].modifier);
            Assert.Equal(ModifierKeys.None, list[1].modifier);
            Assert.Equal(-1, list[0].id);

            var again = Shortcuts.load(Shortcuts.serialize(list));
            Assert.Equal(list[0].key, again[0].key);
            Assert.Equal(list[0].modifier, again[0].modifier);
            Assert.Equal(list[1].toolID, again[1].toolID);

            Assert.Empty(Shortcuts.load("not json"));
            Assert.Empty(Shortcuts.load(null));
        }

        [Fact]
        public void HotKeyTextListsModifiersThenKey()
        {
            Assert.Equal("Ctrl + Alt + Shift + F5", Shortcut.getHotKeyString(ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift, Key.F5));
            Assert.Equal("Ctrl + Win", Shortcut.getHotKeyString(ModifierKeys.Control | ModifierKeys.Windows, Key.None));
        }

        static object callPrivate(Type type, string method) =>
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

        static T field<T>(Type type, string name) =>
            (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);


        [Fact]
        public void RegularUpdateCheckKeepsItsTimeOfDayAndComesBackDaily()
        {
            var due = DateTime.Now - TimeSpan.FromDays(2) + TimeSpan.FromHours(3);
            typeof(UpdaterCheck).GetField("_nextCheckTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, due);
            var before = DateTime.Now;
            callPrivate(typeof(UpdaterCheck), "onRegularUpdateTimerTick");
            var after = DateTime.Now;
            var next = field<DateTime>(typeof(UpdaterCheck), "_nextCheckTime");
            Assert.Equal(due.TimeOfDay, next.TimeOfDay);
            Assert.InRange(next - before, TimeSpan.Zero, TimeSpan.FromDays(1));
            var timer = field<DispatcherTimer>(typeof(UpdaterCheck), "_regularUpdateTimer");
            Assert.InRange(timer.Interval, next - after, next - before);
            timer.Stop();
        }

        [Fact]
        public void UpdateCheckIntervalIsTheMachinesInitialDelayWhenSet()
        {
            var key = System.IO.Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath, "Updater");
            using (var updater = Registry.LocalMachine.CreateSubKey(key))
                updater.SetValue("initial-delay", 90);
            try
            {
                callPrivate(typeof(UpdaterCheck), "onRegularUpdateTimerTick");
                var timer = field<DispatcherTimer>(typeof(UpdaterCheck), "_regularUpdateTimer");
                Assert.Equal(TimeSpan.FromSeconds(90), timer.Interval);
                timer.Stop();
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(key, false);
            }
        }

        /// <summary>
        /// CEP's preferences held in memory: their constructor reaches WPF's Application, and their
        /// setter a dispatcher call that Mono lacks. Made without a constructor call.
        /// </summary>
        class CepPrefsInMemory : CEPPreferences
        {
            Dictionary<System.Windows.DependencyProperty, object> _values;
            Dictionary<System.Windows.DependencyProperty, object> Values => _values ?? (_values = new Dictionary<System.Windows.DependencyProperty, object>());
            public override object GetValueAsync(System.Windows.DependencyProperty dp) => Values.TryGetValue(dp, out var v) ? v : dp.DefaultMetadata.DefaultValue;
            public override void SetValueAsync(System.Windows.DependencyProperty dp, object value) => Values[dp] = value;
        }

        [Fact]
        public void UsageReportDueDateStaysOnlyWithinFourDays()
        {
            var cepPrefs = typeof(CEP).GetProperty("Prefs");
            var saved = CEP.Prefs;
            try
            {
                var now = DateTime.UtcNow;
                foreach (var (stored, kept) in new[] { (now.AddDays(1), true), (now.AddDays(10), false), (now.AddDays(-1), false) })
                {
                    var prefs = (CepPrefsInMemory)FormatterServices.GetUninitializedObject(typeof(CepPrefsInMemory));
                    prefs.SendCEPLogs = false;
                    prefs.CEPSyncDate = stored;
                    cepPrefs.SetValue(null, prefs);
                    // With reporting off nothing is packed or sent; the due date still moves on.
                    CEPGrab.sendCEP(false);
                    if (kept)
                        Assert.Equal(stored, prefs.CEPSyncDate);
                    else
                        Assert.InRange(prefs.CEPSyncDate - now, TimeSpan.FromDays(4), TimeSpan.FromDays(4) + TimeSpan.FromMinutes(1));
                }
            }
            finally
            {
                cepPrefs.SetValue(null, saved);
            }
        }


        [Theory]
        [InlineData("status=OK id=7F3A-22", true, "7F3A-22")]
        [InlineData("status=OK 91", true, "91")]
        [InlineData("status=ERROR bad file", false, "status=ERROR bad file")]
        [InlineData(null, false, "")]
        public void ReportUploadAnswerGivesTheReportId(string answer, bool ok, string message)
        {
            var result = ProblemReport.parseAnswer(answer);
            Assert.Equal(ok, result.IsSuccess);
            Assert.Equal(message, result.Message);
        }

        [Theory]
        [InlineData("cap ar", true)]
        [InlineData("area", true)]
        [InlineData("rea", false)]
        [InlineData("capture video", false)]
        public void SearchWordsMustEachStartAWord(string search, bool found)
        {
            // SearchEngine's match rule (the tool list itself holds WPF images, so it is checked alone).
            var match = typeof(Agent.Search.SearchEngine).GetMethod("checkSearchWordsOnArray", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(found, match.Invoke(null, new object[] { search.Split(' '), new[] { "capture", "area" } }));
        }

        [Fact]
        public void AToolInfoWithoutKeywordsGivesSearchAnEmptyList()
        {
            // SearchEngine joins a tool's keyword lists as they are: a missing list must be an empty one.
            var split = typeof(ToolInfoExtractor).GetMethod("splitList", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Empty((string[])split.Invoke(null, new object[] { null }));
            Assert.Equal(new[] { "zip", "7z" }, split.Invoke(null, new object[] { "zip; 7z;" }));
        }

        [Fact]
        public void ToolUpdateComparesWordListsAsSetsAndRunActionsByName()
        {
            // ToolInfo's image fields resolve through the ImageSource stand-in of DownloaderTests.
            var tool = new ToolInfo { toolID = "T", keywords = new[] { "a", "b" }, runAction = CustomRunActions.RunAction.MousePos };
            var words = new ToolInfo.CompareStringsList();
            Assert.False(words.compareAndSet(tool, new ToolInfoWrap { keywords = new[] { "b", "a" } }, "Keywords"));
            Assert.True(words.compareAndSet(tool, new ToolInfoWrap { keywords = new[] { "a", "c" } }, "Keywords"));
            Assert.Equal(new[] { "a", "c" }, tool.keywords);
            Assert.True(words.compareAndSet(tool, new ToolInfoWrap { keywords = null }, "Keywords"));
            Assert.Null(tool.keywords);

            var actions = new ToolInfo.CompareRunActions();
            Assert.False(actions.compareAndSet(tool, new ToolInfoWrap { runAction = "MousePos" }, "RunAction"));
            Assert.True(actions.compareAndSet(tool, new ToolInfoWrap { runAction = "unknown" }, "RunAction"));
            Assert.Equal(CustomRunActions.RunAction.None, tool.runAction);
        }

        [Fact]
        public void LibraryTagFilterUsesTheToolsTagsAndItsNewLabel()
        {
            var tool = new ToolInfo { tags = new ToolsTags("Files;Utilities"), showNewLabel = true };
            Assert.True(tool.hasTag(ToolTag.All));
            Assert.True(tool.hasTag(ToolTag.Files));
            Assert.False(tool.hasTag(ToolTag.Video));
            Assert.True(tool.hasTag(ToolTag.New));
            tool.showNewLabel = false;
            Assert.False(tool.hasTag(ToolTag.New));
        }

        [Fact]
        public void FavouritesKeepEachToolOnceInTheOrderTheUserGives()
        {
            // AgentPreferences loads itself from the registry through WPF; here it is a bare
            // dependency object holding the stored value, which StorableToolsList reads and writes.
            var prefs = (AgentPreferences)FormatterServices.GetUninitializedObject(typeof(AgentPreferences));
            typeof(DependencyObject).GetConstructor(Type.EmptyTypes).Invoke(prefs, null);
            prefs.FavoriteTools = "A;B;A";
            var favs = new StorableToolsList(prefs, AgentPreferences.FavoriteToolsProp);
            ToolInfo a = new ToolInfo { toolID = "A" }, b = new ToolInfo { toolID = "B" }, c = new ToolInfo { toolID = "C" };

            Assert.True(favs.hasTool(b));
            Assert.False(favs.add(a));
            Assert.True(favs.add(c));
            Assert.Equal("A;B;C", prefs.FavoriteTools);
            favs.insertBefore(c, a);
            Assert.Equal("C;A;B", prefs.FavoriteTools);
            favs.insertBefore(c, null);
            Assert.Equal("A;B;C", prefs.FavoriteTools);
            Assert.True(favs.remove(b));
            Assert.False(favs.remove(b));
            Assert.Equal("A;C", prefs.FavoriteTools);
        }

        class InstanceApp : ISingleInstanceApp
        {
            internal string[] FirstArgs, SecondArgs;
            internal readonly ManualResetEvent Started = new ManualResetEvent(false), GotSecond = new ManualResetEvent(false), Quit = new ManualResetEvent(false);
            public void OnFirstInstance(string[] args) { FirstArgs = args; Started.Set(); Quit.WaitOne(10000); }
            public void OnSecondInstance(string[] args) { SecondArgs = args; GotSecond.Set(); }
        }

        // SingleInstance asks whether its app is a ToolboxApplication, a WPF Application: under Mono
        // PresentationFramework resolves to the empty stand-in below (set when the assembly loads,
        // as DownloaderTests does for PresentationCore).
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void resolveApplicationType()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("PresentationFramework,") ? typeof(AgentTests).Assembly : null;
        }

        [Fact]
        public void ASecondStartHandsItsArgumentsToTheRunningAgent()
        {
            // EntryPoint.start runs SingleInstance so; the running agent's OnSecondInstance gets them.
            var id = Guid.NewGuid().ToString("B");
            var running = new InstanceApp();
            var first = new Thread(() => new SingleInstance(running, id).Run(new[] { "--silent" }));
            first.Start();
            Assert.True(running.Started.WaitOne(10000));
            var second = new InstanceApp();
            new SingleInstance(second, id).Run(new[] { "--show-renew-error", "42" });
            Assert.True(running.GotSecond.WaitOne(10000));
            Assert.Equal(new[] { "--show-renew-error", "42" }, running.SecondArgs);
            Assert.Equal(new[] { "--silent" }, running.FirstArgs);
            Assert.Null(second.FirstArgs);
            running.Quit.Set();
            first.Join();
        }
    }
}

namespace System.Windows
{
    /// <summary>Stands in for PresentationFramework's type under Mono (see AgentTests).</summary>
    public class Application { }
}
