/*
 * Models one "suggest a tool" prompt per tool. A SuggestedToolData subclass supplies the dialog
 * texts and timing intervals, and SuggestedTool<PrefsT> keeps DoNotSuggest, IsDelayed and
 * NextDateToDetect in preferences named "ToolsAds." plus the suggestion id. At construction each
 * suggestion computes its first eligible date and registers with ToolSupportCenter. A trigger (a
 * clipboard URL, a timer, a start under test) calls showDialog, which waits an optional delay,
 * re-checks opt-out, date and license, and then asks the center for its single dialog. When the
 * dialog closes, onDialogClosed stores the choice, pushes the date out and logs the action.
 * EnergySaver separately watches power broadcasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Agent.Properties;
using Agent.Views;
using StateCommon;
using ToolboxCommon;
using CommonPreferences = ToolboxCommon.CommonPreferences;
using ToolboxCommon.License;
using App = Agent.App;
using Point = System.Windows.Point;

namespace Agent.ToolSupport
{
    /// <summary>
    /// Static description of one suggestion. Identifiers and dialog content are abstract, and the
    /// timing values are virtual defaults, so a concrete suggestion overrides only what differs.
    /// </summary>
    abstract class SuggestedToolData
    {
        abstract internal string ItemId { get; }
        abstract internal string DlgTitle { get; }
        abstract internal string DlgText { get; }
        abstract internal string DlgImgResource { get; }

        /// <summary>
        /// Key for the preference store and for the "-suggest" test switch. It defaults to ItemId,
        /// so two suggestions for the same item share preferences unless one overrides it.
        /// </summary>
        internal virtual string SuggestionID => ItemId;

        internal virtual InfoItemType ItemType => InfoItemType.Tool;

        /// <summary>
        /// Read by determineNextDate during a valid trial: the first dialog is placed this long
        /// after the activation day, at 08:00 local time plus a random offset.
        /// </summary>
        internal virtual TimeSpan TrialDelayInterval => LicenseManager.DEFAULT_TRIAL_LENGTH;

        internal virtual TimeSpan FirstDelayInterval => TimeSpan.FromDays(7);

        /// <summary>
        /// Gap before the next attempt after a dialog was shown or closed. It is the whole trial
        /// length during a trial and 3 days otherwise; ToolSupportCenter.getNextDateToDetect may
        /// stretch it to the global suggestion window.
        /// </summary>
        internal virtual TimeSpan LaterDelayInterval => LicenseManager.License.IsTrial() ?
            LicenseManager.DEFAULT_TRIAL_LENGTH :
            TimeSpan.FromDays(3);

        /// <summary>
        /// Passed through ToolSupportCenter.getDialogBeforeDelay, which replaces it with zero under
        /// test or when IgnoreDialogDelay is set.
        /// </summary>
        internal virtual TimeSpan DelayToShowDialog => TimeSpan.Zero;

        /// <summary>
        /// Time-triggered suggestions are rejected in the CanShowDependent scheduler state, and
        /// their earliest date gets an extra IntervalForTimeTriggered.
        /// </summary>
        internal virtual bool IsTimeTriggered => false;
    }

    /// <summary>
    /// Persistent state of one suggestion, stored under the preference name
    /// "ToolsAds.&lt;SuggestionID&gt;".
    /// </summary>
    public class SuggestedToolPreferences: ToolPreferences
    {
        public SuggestedToolPreferences(string suggestionId)
        :base("ToolsAds." + suggestionId)
        { }

        public static readonly DependencyProperty IsDelayedProp =
            DependencyProperty.Register("IsDelayed", typeof(bool), typeof(SuggestedToolPreferences));
        public bool IsDelayed
        {
            get { return (bool)GetValue(IsDelayedProp); }
            set { SetValue(IsDelayedProp, value); }
        }

        /// <summary>
        /// Sticky opt-out. It is set from the dialog checkbox or when the item appears in the
        /// executed-tools set, and updateDoNotSuggest never clears it once it is true.
        /// </summary>
        public static readonly DependencyProperty DoNotSuggestProp =
            DependencyProperty.Register("DoNotSuggest", typeof(bool), typeof(SuggestedToolPreferences));
        public bool DoNotSuggest
        {
            get { return (bool)GetValue(DoNotSuggestProp); }
            set { SetValue(DoNotSuggestProp, value); }
        }

        /// <summary>
        /// Kept as a string and converted with dateFromString/stringFromDate. SuggestedTool
        /// compares the result against DateTime.MinValue as its "not yet scheduled" value.
        /// </summary>
        public static readonly DependencyProperty NextDateToDetectProp =
            DependencyProperty.Register("NextDateToDetect", typeof(string), typeof(SuggestedToolPreferences));
        public DateTime NextDateToDetect
        {
            get
            {
                var result = GetValue(NextDateToDetectProp) as string;
                return dateFromString(result);
            }
            set
            { SetValue(NextDateToDetectProp, stringFromDate(value)); }
        }
    }

    /// <summary>
    /// Builds the concrete preferences type by reflection, because a new() constraint allows only
    /// parameterless construction and the suggestion id must be passed in. PrefsT needs a public
    /// constructor taking one string; otherwise GetConstructor returns null and the Invoke call
    /// throws NullReferenceException.
    /// </summary>
    internal static class PreferencesFactory<PrefsT> where PrefsT: SuggestedToolPreferences
    {
        internal static PrefsT create(string suggestionId) 
        {
            return typeof(PrefsT).GetConstructor(new Type[] { typeof(string) })
                .Invoke(new object[] { suggestionId }) as PrefsT;
        }
    }

    /// <summary>
    /// Non-generic base, so that ToolSupportCenter can keep suggestions with different preference
    /// types in one list and call back into them.
    /// </summary>
    abstract class SuggestedToolBase : ToolActionsPerformer
    {
        protected internal SuggestedToolData ToolData { get; private set; }

        protected SuggestedToolBase(SuggestedToolData toolData)
        {
            ToolData = toolData;
        }

        internal abstract void onDialogClosed(SuggestionDialog.CloseReasons closeReason, bool isDoNotSuggestChecked);

        public bool IsToolUnderTest { get; protected set; }

        /// <summary>
        /// Returns false when the center refuses, in which case no dialog exists and no date is
        /// stamped. On true the dialog is already visible and LastSuggestionDialogDate has been set
        /// to now.
        /// </summary>
        protected bool tryShowSuggestionDialog(IInfoItem ti)
        {
            var dlg = ToolSupportCenter.tryCreateDialogForTool(this, ti);

            if (dlg == null)
                return false;

            Logging.LOG("Show suggestion dialog for " + ToolData.SuggestionID);
            return true;
        }

        /// <summary>
        /// A positive delay defers validateAndShowDialog through a timeout, so every check runs
        /// when the dialog is about to appear rather than when the trigger fired. Zero or a
        /// negative delay runs the checks immediately.
        /// </summary>
        protected void showDialogWithDelay(TimeSpan delay)
        {
            if (delay > TimeSpan.Zero)
            {
                Utils.performActionAfterTimeout((int)delay.TotalMilliseconds, validateAndShowDialog);
            }
            else
                validateAndShowDialog();
        }

        protected abstract void validateAndShowDialog();


        /// <summary>
        /// MinValue means no in-memory value has been set yet; SuggestedTool then reads the
        /// persisted date instead.
        /// </summary>
        protected internal virtual DateTime NextDateToDetect { get; protected set; } = DateTime.MinValue;

        /// <summary>
        /// Called from the center's periodic check. It returns false when the suggestion has
        /// stopped itself.
        /// </summary>
        internal abstract bool updateState();
    }

    class SuggestedTool<PrefsT>: SuggestedToolBase where PrefsT: SuggestedToolPreferences
    {
        protected PrefsT Prefs { get; private set; }

        /// <summary>
        /// Reads prefer the in-memory date and fall back to the stored one. Writes always update
        /// memory but skip storage for a tool under test, so test runs leave the persisted schedule
        /// untouched.
        /// </summary>
        protected internal override DateTime NextDateToDetect
        {
            get
            {
                if (base.NextDateToDetect == DateTime.MinValue)
                    return Prefs.NextDateToDetect;

                return base.NextDateToDetect;
            }

            protected set
            {
                base.NextDateToDetect = value;

                if (!IsToolUnderTest)
                    Prefs.NextDateToDetect = value;
            }
        }

        /// <summary>
        /// Order matters here. Prefs must exist and IsToolUnderTest must be known before
        /// determineNextDate runs, because the NextDateToDetect setter consults both.
        /// </summary>
        internal SuggestedTool(SuggestedToolData toolData)
            : base(toolData)
        {
            Prefs = PreferencesFactory<PrefsT>.create(ToolData.SuggestionID);
            // A tool is under test only when the app runs in automated test mode without a license
            // and the command line holds "<SuggestionID>-suggest".
            IsToolUnderTest = App.isAutoTestWOLicense && Environment.GetCommandLineArgs().Contains(
                ToolData.SuggestionID + "-suggest");
            LicenseManager.License.LicenseActivated += onLicenseActivated;
            determineNextDate(toolData);

            updateDoNotSuggest();
            Logging.LOGEXT($"Initial suggestion state for {ToolData.SuggestionID}: " +
                $"DoNotSuggest = {Prefs.DoNotSuggest} NextDateToDetect = {NextDateToDetect}");
        }

        /// <summary>
        /// A new activation restarts the wait with the first-delay interval and replaces any
        /// previously scheduled date.
        /// </summary>
        protected virtual void onLicenseActivated() 
        {
            NextDateToDetect = DateTime.UtcNow + ToolSupportCenter.getFirstDelay(IsToolUnderTest, ToolData.FirstDelayInterval);
        }

        /// <summary>
        /// If there is no date and no valid trial, the date becomes now plus the first delay.
        /// During a valid trial with a distinct TrialDelayInterval and IsDelayed still false, the
        /// date is derived from the activation day. In every other case the stored date is kept.
        /// The stored date is then always passed through registerAndGetNextDate, which also
        /// registers the tool.
        /// </summary>
        internal void determineNextDate(SuggestedToolData toolData)
        {
            if (NextDateToDetect == DateTime.MinValue && !LicenseManager.License.IsValidTrial())
            {
                NextDateToDetect = DateTime.UtcNow + ToolSupportCenter.getFirstDelay(IsToolUnderTest, ToolData.FirstDelayInterval);

            }
            else if (LicenseManager.License.IsValidTrial())
            {
                if (toolData.TrialDelayInterval != ToolData.FirstDelayInterval && !Prefs.IsDelayed)
                {
                    // GetValueOrDefault yields DateTime's default when there is no activation
                    // date. Only the calendar day is kept, and it is reinterpreted as local
                    // midnight, so the trial date counts from the start of the activation day.
                    var date = LicenseManager.License.GetActivationDate().GetValueOrDefault().Date;
                    var localActivationDate = new DateTime(date.Ticks, DateTimeKind.Local);
                    // Example: activation on day D with a 6-day TrialDelayInterval gives D+6 at
                    // 08:00 local time, converted to UTC.
                    var trialDate = localActivationDate.Add(toolData.TrialDelayInterval).AddHours(8).ToUniversalTime();
                    DateTime triggerDate = DateTime.UtcNow;

                    // Today's UTC date and the trial date both equal the activation day, so the
                    // suggestion is scheduled 30 minutes from now instead.
                    if (triggerDate.Date == localActivationDate.Date && trialDate.Date == localActivationDate.Date)
                    {
                        NextDateToDetect = DateTime.UtcNow.AddMinutes(30);
                    }
                    else if (trialDate > DateTime.UtcNow)
                    {
                        // The random 0–119 minute offset is drawn only when the current date is
                        // not already on the trial day. Restarts on that day therefore keep the
                        // time chosen earlier instead of drawing a new one.
                        if (NextDateToDetect.Date != trialDate.Date)
                        {
                            var minutes = new Random();
                            var r = minutes.Next(120);
                            NextDateToDetect = trialDate.AddMinutes(r);
                        }
                    }
                    else
                    {
                        // The trial date has passed. If it was earlier today (UTC), the suggestion
                        // is due now; otherwise it falls back to the first delay from now.
                        if (trialDate.Date == DateTime.UtcNow.Date)
                        {
                            NextDateToDetect = DateTime.UtcNow;
                        }
                        else
                        {
                            NextDateToDetect = DateTime.UtcNow + ToolSupportCenter.getFirstDelay(IsToolUnderTest, ToolData.FirstDelayInterval);
                        }
                    }
                }

            }

            // Uses Prefs.NextDateToDetect, the persisted value, rather than the property. Outside
            // a valid trial the center pushes it to at least the global suggestion window, and
            // under test it becomes now.
            NextDateToDetect = ToolSupportCenter.registerAndGetNextDate(this, IsToolUnderTest, Prefs.NextDateToDetect);
        }

        /// <summary>
        /// Once DoNotSuggest is true it stays true. Otherwise it becomes true as soon as the
        /// executed-tools set contains ItemId; that set is either passed in or read from common
        /// preferences.
        /// </summary>
        internal virtual void updateDoNotSuggest(HashSet<string> list = null)
        {
            if (Prefs.DoNotSuggest)
                return;

            if (list == null)
                list = App.CommonPrefs.getExecutedToolsSet();

            Prefs.DoNotSuggest = list.Contains(ToolData.ItemId);
        }

        /// <summary>
        /// Unregisters first, so the center's periodic updateSuggestionStates no longer reaches a
        /// stopped tool.
        /// </summary>
        internal override void stop()
        {
            ToolSupportCenter.unregisterTool(this);
            base.stop();
        }

        /// <summary>
        /// Under test the dialog is requested right at start. Both validateAndShowDialog and
        /// canShowDialog let such a tool through without checks.
        /// </summary>
        internal override void start()
        {
            base.start();

            if (IsToolUnderTest)
            {
                showDialog();
                return;
            }
        }

        /// <summary>
        /// Ignores the passed set and rereads it through updateDoNotSuggest. The tool stops for
        /// good once the item counts as executed or the user has opted out.
        /// </summary>
        internal override void onExecutedToolsChanged(HashSet<string> executedTools)
        {
            updateDoNotSuggest();

            if (Prefs.DoNotSuggest)
                stop();
        }

        internal void showDialog()
        {
            showDialogWithDelay(DelayBeforeDialog);
        }

        /// <summary>
        /// Checks run in this order: opt-out (which also stops the tool), date, license, then the
        /// center's gates inside showDialogInternal. An invalid license only skips this attempt and
        /// leaves the tool running.
        /// </summary>
        protected override void validateAndShowDialog()
        {
            if (IsToolUnderTest)
            {
                showDialogInternal();
                return;
            }

            updateDoNotSuggest();

            if (Prefs.DoNotSuggest)
            {
                Logging.LOGEXT("Suggestion logic is finished for " + ToolData.SuggestionID);
                stop();
                return;
            }

            if (DateTime.UtcNow < NextDateToDetect)
                return;

            if (!LicenseManager.License.IsValid())
            {
                Logging.LOGEXT("Suggestion logic is finished (invalid license) for " + ToolData.SuggestionID);
                return;
            }

            // Only a dialog that was actually shown reschedules. Setting IsDelayed also turns off
            // the activation-day scheduling in determineNextDate on later starts.
            if (showDialogInternal())
            {
                NextDateToDetect = ToolSupportCenter.getNextDateToDetect(this, IsToolUnderTest, ToolData.LaterDelayInterval);
                Utils.execInDispatcher(()=> Prefs.IsDelayed = true);
            }
        }

        private TimeSpan DelayBeforeDialog => ToolSupportCenter.getDialogBeforeDelay(this, IsToolUnderTest, ToolData.DelayToShowDialog);

        /// <summary>
        /// No dialog is shown unless there is something to highlight. If getItemToHighLight returns
        /// null, this returns false and nothing is recorded.
        /// </summary>
        protected virtual bool showDialogInternal()
        {
            var ti = getItemToHighLight();
            if (ti == null)
                return false;

            return tryShowSuggestionDialog(ti);
        }

        /// <summary>
        /// The center calls this after clearing its dialog field and resetting
        /// LastSuggestionDialogDate to now, so getNextDateToDetect computes the next window from
        /// the close time.
        /// </summary>
        internal override void onDialogClosed(SuggestionDialog.CloseReasons closeReason, bool isDoNotSuggestChecked)
        {
            // Under test the checkbox is not persisted, so userAction below reflects the stored
            // flag.
            if (!IsToolUnderTest)
                Prefs.DoNotSuggest = isDoNotSuggestChecked;

            // Null when the item cannot be highlighted. In that case an accepted dialog only logs
            // the action.
            var toolInfo = getItemToHighLight();
            NextDateToDetect = ToolSupportCenter.getNextDateToDetect(this, IsToolUnderTest, ToolData.LaterDelayInterval);
            Utils.execInDispatcher(() => Prefs.IsDelayed = true);

            string userAction;
            if (closeReason == SuggestionDialog.CloseReasons.Accept)
            {
                userAction = Prefs.DoNotSuggest ?
                    CEP.ToolsSuggestions.USER_ACTION_ACCEPT_AND_NEVER : CEP.ToolsSuggestions.USER_ACTION_ACCEPT_AND_LATER;

                if (toolInfo != null)
                {
                    // Highlights the tool, then shows the panel 300 ms later.
                    Overlay.highlightItem(toolInfo);

                    Utils.performActionAfterTimeout(300,
                    () => App.MainWnd.showPanel(true));

                }
            }
            else
                userAction = Prefs.DoNotSuggest ?
                    CEP.ToolsSuggestions.USER_ACTION_DO_NOT_SUGGEST : CEP.ToolsSuggestions.USER_ACTION_LATER;

            CEP.log(CEP.ToolsSuggestions.ACTION_SUGGESTION_DIALOG, new CEPDictionary()
            { { CEP.ToolsSuggestions.OPTION_SUGGESTOR_TYPE, ToolData.SuggestionID },
              { CEP.ToolsSuggestions.OPTION_USER_ACTION, userAction },
            });

            Logging.LOGEXT($"Suggestion dialog closed for {ToolData.SuggestionID}." +
                $" DoNotSuggest = {Prefs.DoNotSuggest}, Highlight in Agent = {closeReason == SuggestionDialog.CloseReasons.Accept}");
        }

        /// <summary>
        /// Only tool-type items qualify, and only while the main window exists and shows
        /// normalAgentFace. It returns the first ToolsCenter entry whose toolID equals ItemId, or
        /// null.
        /// </summary>
        internal IInfoItem getItemToHighLight()
        {
            if (App.MainWnd != null && ViewsManager.CurrentPanel == App.MainWnd.normalAgentFace &&
                ToolData.ItemType == InfoItemType.Tool)
            {
                return ToolsCenter.Tools.FirstOrDefault(x => x.toolID == ToolData.ItemId);
            }

            return null;
        }

        /// <summary>
        /// Refreshes the opt-out and stops the tool when it is set. A tool under test keeps running
        /// regardless.
        /// </summary>
        internal override bool updateState()
        {
            updateDoNotSuggest();

            if (Prefs.DoNotSuggest && !IsToolUnderTest)
            {
                stop();
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Suggestion triggered by copying a URL whose host is in a fixed list. It listens for
    /// clipboard updates on the main window's HwndSource.
    /// </summary>
    class SuggestedDownloadTool : SuggestedTool<SuggestedToolPreferences>
    {
        internal string[] _hosts;
        string ToolId;

        internal SuggestedDownloadTool(SuggestedToolData toolData, string[] hosts)
            : base(toolData)
        {
            // A null array throws, while an empty array is accepted and never matches.
            if (hosts == null)
                throw new Exception($"Empty hosts are passed for suggested tool: {toolData.ItemId}");

            _hosts = hosts;
            ToolId = toolData.ItemId;
        }

        internal override void start()
        {
            base.start();

            if (App.MainWnd.HSource != null)
            {
                var res = Win32Api.AddClipboardFormatListener(App.MainWnd.HSource.Handle);

                Logging.PTLogExt("[DowbloadAds] start listener: {0}, {1}",
                res, Marshal.GetLastWin32Error());

                // AddClipboardFormatListener delivers WM_CLIPBOARDUPDATE as a window message to
                // that handle, so the hook on the same source is what receives it.
                App.MainWnd.HSource.AddHook(wndProc);
            }
        }

        internal override void stop()
        {
            if (App.MainWnd.HSource != null)
            {
                var res = Win32Api.RemoveClipboardFormatListener(App.MainWnd.HSource.Handle);
                Logging.PTLogExt("[DowbloadAds] stop listener: {0}, {1}",
                    res, Marshal.GetLastWin32Error());
                // A failure while removing the hook is ignored, so base.stop and unregistration
                // still run.
                try
                {
                    App.MainWnd.HSource.RemoveHook(wndProc);
                }
                catch
                { }

            }
            base.stop();
        }

        /// <summary>
        /// Never marks the message handled and returns zero, so other hooks still see it. The
        /// clipboard is read later on the dispatcher.
        /// </summary>
        private IntPtr wndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)Win32Message.WM_CLIPBOARDUPDATE)
            {
                Utils.execInDispatcher(processClipboard);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Static, so it is shared by every SuggestedDownloadTool instance. A check by one instance
        /// that passes its date gate suppresses checks by all instances for the next second.
        /// </summary>
        static DateTime _lastCheckClipboardTime = DateTime.MinValue;

        private void processClipboard()
        {
            var curTime = DateTime.UtcNow;

            if (curTime < NextDateToDetect)
                return;

            // At most one check per second, measured from the last check that got past the date
            // test.
            if ((curTime - _lastCheckClipboardTime).TotalMilliseconds < 1000)
                return;

            _lastCheckClipboardTime = curTime;

            // Any failure is swallowed and the clipboard update is ignored. That includes text
            // that is not an absolute URI, which makes the Uri constructor throw.
            try
            {
                Win32Api.CloseClipboard();
                if (!Clipboard.ContainsText())
                    return;

                var host = (new Uri(Clipboard.GetText())).Host.ToLower();
                if (host.StartsWith("www."))
                    host = host.Substring(4);

                checkHostString(host);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Under test any host triggers the dialog. Otherwise the host must be listed, the tool not
        /// opted out, the date reached and the license valid. showDialog then repeats the opt-out,
        /// date and license checks after the configured delay.
        /// </summary>
        internal void checkHostString(string host)
        {
            if (IsToolUnderTest)
            {
                showDialog();
                return;
            }

            if (Prefs.DoNotSuggest || !_hosts.Contains(host))
                return;

            if (DateTime.UtcNow < NextDateToDetect)
                return;

            if (!LicenseManager.License.IsValid())
                return;

            showDialog();
        }
    }

    /// <summary>
    /// Separate from suggestions. When a battery is present and detection is enabled, it launches
    /// the EnergySaver tool with Defines.PowerCheckArgument whenever the machine runs on battery.
    /// </summary>
    internal class EnergySaver : ToolActionsPerformer
    {
        [DllImport(@"EnergySaverCore.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int onBattery();

        [DllImport(@"EnergySaverCore.dll", CallingConvention = CallingConvention.StdCall)]
        static extern bool isBatteryPresent();

        const int WM_POWERBROADCAST = 0x0218;

        /// <summary>
        /// Installs the power-broadcast hook and also checks once immediately, unless the app was
        /// started with App.execAfterResumeParam.
        /// </summary>
        internal override void start()
        {
            base.start();

            App.MainWnd.HSource?.AddHook(wndProc);
            if (NeedToDetectOnBattery && !App.CommandLineArgs.Contains(App.execAfterResumeParam))
                checkPowerStatus();
        }

        internal override void stop()
        {
            try
            {
                App.MainWnd.HSource?.RemoveHook(wndProc);
            }
            catch
            { }
            base.stop();
        }

        /// <summary>
        /// Reacts to every WM_POWERBROADCAST, so each power event while on battery launches the
        /// tool again.
        /// </summary>
        private static IntPtr wndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_POWERBROADCAST && NeedToDetectOnBattery)
            {
                checkPowerStatus();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// When the EnergySaver tool is launched and Utils.isInParallelsVM reports true or no
        /// battery is present, the panel is hidden 500 ms later.
        /// </summary>
        internal override void onLaunchTool(ToolInfo toolInfo, LaunchType launchType, string[] prms)
        {
            if (toolInfo.toolID == "EnergySaver")
            {
                if (Utils.isInParallelsVM() || !isBatteryPresent())
                    Utils.performActionAfterTimeout(500, () => App.MainWnd?.hidePanel(true));
            }
        }

        /// <summary>
        /// Runs the tool's installPath unelevated with the power-check argument. If the tool is not
        /// in ToolsCenter, it only logs.
        /// </summary>
        static void runTool()
        {
            var toolInfo = ToolsCenter.Tools.FirstOrDefault(x => x.toolID == "EnergySaver");
            if (toolInfo == null)
            {
                Logging.LOG("EnergySaver tool was not found");
                return;
            }

            Utils.executeProcessUnelevated(toolInfo.installPath, Defines.PowerCheckArgument);
        }

        /// <summary>
        /// onBattery returns an int, and any non-zero value counts as running on battery.
        /// </summary>
        static void checkPowerStatus()
        {
            if (onBattery() != 0)
                runTool();
        }

        /// <summary>
        /// No battery gives false, and an explicit "detectBattery" of false gives false. An unset
        /// value gives true unless Utils.isInParallelsVM. An explicit true gives true unless the VM
        /// check holds and DisabledInVmDialogShown is set.
        /// </summary>
        private static bool NeedToDetectOnBattery
        {
            get
            {
                if (!isBatteryPresent())
                    return false;

                var needToDetect = new ToolPreferences("EnergySaver").getValueTyped<bool>("detectBattery");

                if (needToDetect == false)
                    return false;

                var isInVm = Utils.isInParallelsVM();
                if (needToDetect == null)
                    return !isInVm;

                App.CommonPrefs.load(CommonPreferences.DisabledInVmDialogShownProp);    // Need to fill property
                return !isInVm || !App.CommonPrefs.DisabledInVmDialogShown;
            }
        }
    }
}
