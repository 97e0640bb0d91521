/*
 * Holds the agent's user preferences as WPF dependency properties with registered defaults, and
 * passes each change to PropertyChanged subscribers as the property plus its new value. List-like
 * settings such as hidden panels are kept as delimited strings and edited through split-and-join
 * helpers. StartAgentOnLogin is not a stored value: it reads and changes whether a shortcut exists
 * at the startup link path. When the current user is not an administrator, it relaunches the agent
 * elevated with a command-line argument and waits for it. The static createStartupLink and
 * removeStartupLink do the file work and log failures instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using ToolboxCommon;

namespace Agent
{
    public class AgentPreferences : ToolPreferences
    {
        /// <summary>
        /// Hands the base class the shared tools registry path with a trailing backslash appended.
        /// </summary>
        protected override String getRegKeyPath()
        {
            return CommonDefines.ToolsRegPath + @"\";
        }


        /// <summary>
        /// The UI debug flag is a substring test over the whole command line, so any argument
        /// containing App.dbgUiDebug turns it on. It is set only here, so it stays fixed for the
        /// object's lifetime.
        /// </summary>
        internal AgentPreferences() : base("TelneMexAgent")
        {
            IsInUiDebugMode = Environment.CommandLine.Contains(App.dbgUiDebug);
        }

        /// <summary>
        /// Raised from OnPropertyChanged after the base handling, with the changed dependency
        /// property and its new value; it is raised only when at least one handler is attached.
        /// </summary>
        internal event Action<DependencyProperty, object> PropertyChanged;

        internal Boolean IsInUiDebugMode { get; private set; }

        public UI.LibraryViewTypes LibraryViewType
        {
            get { return (UI.LibraryViewTypes)GetValue(LibraryViewTypeProp); }
            set { SetValue(LibraryViewTypeProp, value); }
        }
        /// <summary>
        /// Defaults to the List view when nothing has been set.
        /// </summary>
        public static readonly DependencyProperty LibraryViewTypeProp = DependencyProperty.Register("LibraryViewType",
            typeof(UI.LibraryViewTypes), typeof(AgentPreferences),
            new PropertyMetadata(UI.LibraryViewTypes.List));

        public String Shortcuts
        {
            // The getter uses "as", so a value that is not a string reads back as null rather than
            // throwing.
            get { return GetValue(ShortcutsProp) as String; }
            set { SetValue(ShortcutsProp, value); }
        }
        public static readonly DependencyProperty ShortcutsProp = DependencyProperty.Register("Shortcuts",
            typeof(String), typeof(AgentPreferences), new PropertyMetadata(""));
        public String FavoriteTools
        {
            get { return GetValue(FavoriteToolsProp) as String; }
            set { SetValue(FavoriteToolsProp, value); }
        }
        /// <summary>
        /// Favorite, recent, permanent and hidden tool lists are each a single string whose default
        /// is empty rather than null.
        /// </summary>
        public static readonly DependencyProperty FavoriteToolsProp = DependencyProperty.Register(
            nameof(FavoriteTools), typeof(String), typeof(AgentPreferences), new PropertyMetadata(String.Empty));

        public String RecentTools
        {
            get { return GetValue(RecentToolsProp) as String; }
            set { SetValue(RecentToolsProp, value); }
        }
        public static readonly DependencyProperty RecentToolsProp = DependencyProperty.Register(
            nameof(RecentTools), typeof(String), typeof(AgentPreferences), new PropertyMetadata(String.Empty));

        public String PermanentTools
        {
            get { return GetValue(PermanentToolsProp) as String; }
            set { SetValue(PermanentToolsProp, value); }
        }
        public static readonly DependencyProperty PermanentToolsProp = DependencyProperty.Register(
            nameof(PermanentTools), typeof(String), typeof(AgentPreferences), new PropertyMetadata(String.Empty));

        public String HiddenTools
        {
            get { return GetValue(HiddenToolsProp) as String; }
            set { SetValue(HiddenToolsProp, value); }
        }
        public static readonly DependencyProperty HiddenToolsProp = DependencyProperty.Register(
            nameof(HiddenTools), typeof(String), typeof(AgentPreferences), new PropertyMetadata(String.Empty));

        public String HiddenToolsSysAndDisk
        {
            get { return GetValue(HiddenToolsSysAndDiskProp) as String; }
            set { SetValue(HiddenToolsSysAndDiskProp, value); }
        }
        /// <summary>
        /// The hidden-tool string is kept in separate properties per group, each independent, with
        /// the same empty default.
        /// </summary>
        public static readonly DependencyProperty HiddenToolsSysAndDiskProp = DependencyProperty.Register(
            nameof(HiddenToolsSysAndDisk), typeof(String), typeof(AgentPreferences), new PropertyMetadata(String.Empty));

        public String HiddenToolsPresentation
        {
            get { return GetValue(HiddenToolsPresentationProp) as String; }
            set { SetValue(HiddenToolsPresentationProp, value); }
        }
        public static readonly DependencyProperty HiddenToolsPresentationProp = DependencyProperty.Register(
            nameof(HiddenToolsPresentation), typeof(String), typeof(AgentPreferences), new PropertyMetadata(String.Empty));

        public String HiddenToolsScreenAndVid
        {
            get { return GetValue(HiddenToolsScreenAndVidProp) as String; }
            set { SetValue(HiddenToolsScreenAndVidProp, value); }
        }
        public static readonly DependencyProperty HiddenToolsScreenAndVidProp = DependencyProperty.Register(
            nameof(HiddenToolsScreenAndVid), typeof(String), typeof(AgentPreferences), new PropertyMetadata(String.Empty));

        public Int32 LastTip
        {
            get { return (Int32)GetValue(LastTipProp); }
            set { SetValue(LastTipProp, value); }
        }
        /// <summary>
        /// Defaults to 0 until a tip index is stored.
        /// </summary>
        public static readonly DependencyProperty LastTipProp = DependencyProperty.Register(
            nameof(LastTip), typeof(Int32), typeof(AgentPreferences), new PropertyMetadata(0));

        public Boolean ProblemReportSendScreenshot
        {
            get { return (Boolean)GetValue(ProblemReportSendScreenshotProp); }
            set { SetValue(ProblemReportSendScreenshotProp, value); }
        }
        public static readonly DependencyProperty ProblemReportSendScreenshotProp = DependencyProperty.Register(
            nameof(ProblemReportSendScreenshot), typeof(Boolean), typeof(AgentPreferences), new PropertyMetadata(false));

        public Boolean TrayIconPinned
        {
            get { return (Boolean)GetValue(TrayIconPinnedProp); }
            set { SetValue(TrayIconPinnedProp, value); }
        }
        /// <summary>
        /// No metadata is passed, so the default is WPF's default for Boolean, false.
        /// </summary>
        public static readonly DependencyProperty TrayIconPinnedProp = DependencyProperty.Register(
            nameof(TrayIconPinned), typeof(Boolean), typeof(AgentPreferences));

        public String HiddenPanels
        {
            get { return GetValue(HiddenPanelsProp) as String; }
            set { SetValue(HiddenPanelsProp, value); }
        }
        /// <summary>
        /// Delimited list of panel names; read and edited through getHiddenPanels, addHiddenPanel
        /// and removeHiddenPanel rather than by hand.
        /// </summary>
        public static readonly DependencyProperty HiddenPanelsProp = DependencyProperty.Register(
            nameof(HiddenPanels), typeof(String), typeof(AgentPreferences), new PropertyMetadata(String.Empty));

        public Boolean UseWinThemeBg
        {
            get { return (Boolean)GetValue(UseWinThemeBgProp); }
            set { SetValue(UseWinThemeBgProp, value); }
        }
        public static readonly DependencyProperty UseWinThemeBgProp = DependencyProperty.Register(
            nameof(UseWinThemeBg), typeof(Boolean), typeof(AgentPreferences), new PropertyMetadata(false));

        public Boolean NonFirstRun
        {
            get { return (Boolean)GetValue(NonFirstRunProp); }
            set { SetValue(NonFirstRunProp, value); }
        }
        public static readonly DependencyProperty NonFirstRunProp = DependencyProperty.Register(
            nameof(NonFirstRun), typeof(Boolean), typeof(AgentPreferences), new PropertyMetadata(false));

        public DateTime LastResumeTime
        {
            get { return (DateTime)GetValue(LastResumeTimeProp); }
            set { SetValue(LastResumeTimeProp, value); }
        }
        /// <summary>
        /// DateTime.MinValue serves as the default when no resume time has been recorded.
        /// </summary>
        public static readonly DependencyProperty LastResumeTimeProp = DependencyProperty.Register(
            nameof(LastResumeTime), typeof(DateTime), typeof(AgentPreferences), new PropertyMetadata(DateTime.MinValue));

        public Boolean ShowTipsPanel
        {
            get { return (Boolean)GetValue(ShowTipsPanelProp); }
            set { SetValue(ShowTipsPanelProp, value); }
        }
        public static readonly DependencyProperty ShowTipsPanelProp = DependencyProperty.Register(
            nameof(ShowTipsPanel), typeof(Boolean), typeof(AgentPreferences), new PropertyMetadata(false));

        public Int32 TutorialShown
        {
            get { return (int)GetValue(TutorialShownProp); }
            set { SetValue(TutorialShownProp, value); }
        }
        /// <summary>
        /// No metadata is passed, so the default is WPF's default for Int32, 0.
        /// </summary>
        public static readonly DependencyProperty TutorialShownProp = DependencyProperty.Register(
            nameof(TutorialShown), typeof(Int32), typeof(AgentPreferences));

        public String LastVersionUpdaterOverlay
        {
            get { return (String)GetValue(LastVersionUpdaterOverlayProp); }
            set { SetValue(LastVersionUpdaterOverlayProp, value); }
        }
        /// <summary>
        /// Defaults to the string "1.0.0"; the getter uses a direct cast, which also yields null
        /// for a null value.
        /// </summary>
        public static readonly DependencyProperty LastVersionUpdaterOverlayProp = DependencyProperty.Register(
            nameof(LastVersionUpdaterOverlay), typeof(String), typeof(AgentPreferences), new PropertyMetadata("1.0.0"));

        public Boolean DoNotShowSuggestions
        {
            get { return (Boolean)GetValue(DoNotShowSuggestionsProp); }
            set { SetValue(DoNotShowSuggestionsProp, value); }
        }
        public static readonly DependencyProperty DoNotShowSuggestionsProp = DependencyProperty.Register(
            nameof(DoNotShowSuggestions), typeof(Boolean), typeof(AgentPreferences), new PropertyMetadata(false));

        /// <summary>
        /// Where the agent's icon appears; the default is InTaskBar.
        /// </summary>
        public enum IconPlacements { InTrayOnly, InTaskBar };
        public static readonly DependencyProperty IconPlacementProp = DependencyProperty.Register(
            nameof(IconPlacement), typeof(IconPlacements), typeof(AgentPreferences), new PropertyMetadata(IconPlacements.InTaskBar));
        public IconPlacements IconPlacement
        {
            get { return (IconPlacements)GetValue(IconPlacementProp); }
            set { SetValue(IconPlacementProp, value); }
        }

        public Boolean IconInTrayMsgShown
        {
            get { return (Boolean)GetValue(IconInTrayMsgShownProp); }
            set { SetValue(IconInTrayMsgShownProp, value); }
        }
        public static readonly DependencyProperty IconInTrayMsgShownProp = DependencyProperty.Register(
            nameof(IconInTrayMsgShown), typeof(Boolean), typeof(AgentPreferences), new PropertyMetadata(false));

        public DateTime NextDateToShowUpdate
        {
            // The backing property is a String, so each read goes through dateFromString and each
            // write through stringFromDate. Its default is null, and what that converts to is up
            // to dateFromString.
            get { return dateFromString(GetValue(NextDateToShowUpdateProp) as String); }
            set { SetValue(NextDateToShowUpdateProp, stringFromDate(value)); }
        }
        public static readonly DependencyProperty NextDateToShowUpdateProp = DependencyProperty.Register(
            nameof(NextDateToShowUpdate), typeof(String), typeof(AgentPreferences));

        internal String[] getHiddenPanels()
        {
            // Splits on comma, semicolon, space and tab and drops empty pieces. For example, "a,
            // b;;c" gives ["a","b","c"].
            return HiddenPanels.Split(",; \t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// Matching is exact and case-sensitive. The string is rewritten only when the name is new,
        /// and the rewrite joins with ";" only. For example, "a, b" plus "c" becomes "a;b;c", while
        /// "a, b" plus "a" is left untouched.
        /// </summary>
        internal void addHiddenPanel(String name)
        {
            var names = new List<String>(getHiddenPanels());
            if (!names.Contains(name))
            {
                names.Add(name);
                HiddenPanels = String.Join(";", names);
            }
        }
        /// <summary>
        /// Drops every copy of the name, so a duplicated entry is fully removed. The string is
        /// rewritten with ";" separators only if at least one entry matched.
        /// </summary>
        internal void removeHiddenPanel(String name)
        {
            var names = new List<String>(getHiddenPanels());
            if(names.RemoveAll(x => x == name) > 0)
            {
                HiddenPanels = String.Join(";", names);
            }
        }

        /// <summary>
        /// Builds a shortcut at the startup link path that points to the entry assembly and passes
        /// the silent-start parameter plus a localized description. Nothing is created when
        /// Utils.getAgentStartupLink returns null. Any exception is logged and swallowed, so
        /// callers see no failure.
        /// </summary>
        public static void createStartupLink()
        {
            try
            {
                var agentLocation = Assembly.GetExecutingAssembly().Location;
                String installDir = null;
                using (RegistryKey toolsKey = Registry.LocalMachine.OpenSubKey(CommonDefines.ToolsRegPath))
                {
                    if (toolsKey != null)
                    {
                        installDir = toolsKey.GetValue("InstallLocation") as string;
                    }
                }
                if (String.IsNullOrEmpty(installDir))
                {
                    installDir = Path.GetDirectoryName(agentLocation);
                }
                var linkPath = Utils.getAgentStartupLink();
                if (linkPath != null)
                {
                    ShellApi.CreateShortcut(Assembly.GetEntryAssembly().Location, linkPath,
                        Defines.AgentSilentStartParam, Properties.Strings.prefsStartupLinkDescription);
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Can't create link in startup folder {0}", ex);
            }
        }

        /// <summary>
        /// A null or empty link path is skipped; File.Delete on a path with no file does not throw.
        /// Other exceptions, such as access denied, are logged and swallowed.
        /// </summary>
        public static void removeStartupLink()
        {
            try
            {
                String linkPath = Utils.getAgentStartupLink();
                if (!String.IsNullOrEmpty(linkPath))
                {
                    File.Delete(linkPath);
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("Can't delete link in startup folder {0}", ex);
            }
        }

        public Boolean StartAgentOnLogin
        {
            // True only when a link path is known and a file exists there.
            get
            {
                var linkPath = Utils.getAgentStartupLink();
                return null != linkPath && File.Exists(linkPath);
            }
            set
            {
                var linkPath = Utils.getAgentStartupLink();
                // Enabling does nothing when no link path is known or the shortcut already exists.
                // Otherwise an administrator creates it in-process, and anyone else goes through
                // an elevated relaunch.
                if (value)
                {
                    if (null == linkPath)
                        return;
                    if (File.Exists(linkPath))
                        return;
                    if (Utils.isCurrentUserAdmin())
                    {
                        createStartupLink();
                    }
                    else
                    {
                        execUnderAdmin(App.createLinkArg);
                    }
                }
                else
                {
                    // Disabling first tries a direct delete and falls back to elevation only on
                    // access denied. A null link path makes File.Delete throw
                    // ArgumentNullException, which lands in the general catch and is only logged.
                    try
                    {
                        File.Delete(linkPath);
                    }
                    catch (UnauthorizedAccessException)
                    { 
                        execUnderAdmin(App.removeLinkArg);
                    }
                    catch (Exception ex)
                    {
                        Logging.PTLog("Can't delete file {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Launches the executing assembly elevated with the given arguments and blocks the calling
        /// thread until that process exits. Any exception from launching or waiting is logged and
        /// swallowed. Callers learn the outcome by reading StartAgentOnLogin again, which re-checks
        /// the file.
        /// </summary>
        private void execUnderAdmin(params String[] prms)
        {
            var agentLocation = Assembly.GetExecutingAssembly().Location;
            try
            {
                var proc = Utils.executeProcessElevated(agentLocation, prms);
                proc.WaitForExit();
            }
            catch (Exception ex)
            {
                Logging.PTLog("Wait process failed {0}", ex);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handling runs first, so subscribers see the property after the base has
            // processed the change.
            base.OnPropertyChanged(e);
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(e.Property, e.NewValue);
                // The suggestions opt-out is also reported to CEP and the log. Because it sits
                // inside the subscriber check, this happens only when PropertyChanged has a
                // handler.
                if (e.Property == DoNotShowSuggestionsProp)
                {
                    var isOptedOut = (Boolean)e.NewValue;
                    CEP.log(CEP.ToolsSuggestions.OPTION_USER_ACTION,
                        new CEPDictionary { { CEP.ToolsSuggestions.USER_ACTION_NOT_SHOW_SUGGESTIONS, isOptedOut } });
                    Logging.PTLog("DoNotShowSuggestion was changed to: {0}", isOptedOut);
                }
            }
        }

        public Boolean FadeInOutTogether
        {
            get { return (Boolean)GetValue(FadeInOutTogetherProp); }
            set { SetValue(FadeInOutTogetherProp, value); }
        }
        public static readonly DependencyProperty FadeInOutTogetherProp = DependencyProperty.Register(
            nameof(FadeInOutTogether), typeof(Boolean), typeof(AgentPreferences), new PropertyMetadata(false));

        public Int32 FadeInOutMs
        {
            get { return (Int32)GetValue(FadeInOutMsProp); }
            set { SetValue(FadeInOutMsProp, value); }
        }
        /// <summary>
        /// Fade duration in milliseconds; defaults to 0.
        /// </summary>
        public static readonly DependencyProperty FadeInOutMsProp = DependencyProperty.Register(
            nameof(FadeInOutMs), typeof(Int32), typeof(AgentPreferences), new PropertyMetadata(0));

        public String ApplicationID
        {
            get { return GetValue(ApplicationIDProp) as String; }
            set { SetValue(ApplicationIDProp, value); }
        }
        /// <summary>
        /// Registered as String with no metadata, so its default is null.
        /// </summary>
        public static readonly DependencyProperty ApplicationIDProp = DependencyProperty.Register(
            nameof(ApplicationID), typeof(String), typeof(AgentPreferences));
    }
}
