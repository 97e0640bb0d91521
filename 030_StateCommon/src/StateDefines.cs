/*
 * StateDefines holds the shared memory map names under which each tool publishes its state, and
 * works out how a tool's running mode changes from its command-line arguments. RunningMode and
 * ToolsConflicted are flag sets, so several modes or tools can be combined in one value.
 */
using System;
using System.Linq;

namespace StateCommon {
    public static class StateDefines {
        public static readonly string DO_NOT_SLEEP_MAP_ID = "{469CC1B6-C72C-4A27-B341-99FB47E37013}.DoNotSleep";
        public static readonly string DO_NOT_DISTURB_MAP_ID = "{46932876-1AA0-46F7-AA07-ABE600CD7084}.DoNotDisturb";
        public static readonly string HIDE_DESKTOP_MAP_ID = "{1AA5FE20-0B07-4C77-99A4-77E7624F0A4D}.HideDesktop";
        public static readonly string PRES_MODE_MAP_ID = "{2EC844A1-5C1E-409F-890A-F1DBD53E6B7B}.PresentationMode";
        public static readonly string PRES_MODE_PREF_MAP_ID = "{6B3023A6-32F0-4A9F-AB61-9E596A74D394}.PresModePreferences";
        public static readonly string SLEEP_TIMER_MAP_ID = "{23CFBBB4-C82B-4387-A1CF-E51702E35610}.SleepTimer";
        public static readonly string BREAK_TIME_MAP_ID = "{26C9CFDA-0FBD-4BBA-962F-75F70ADD1C80}.BreakTime";

        public static RunningMode GetTypeFromArgs(string[] args) {
            // "--about" or "--prefs" anywhere in args means GUI; anything else, including empty
            // args, means Background.
            if (args.Contains("--about") || args.Contains("--prefs"))
                return RunningMode.GUI;
            return RunningMode.Background;
        }

        public static RunningMode CalculateNewRunningMode(RunningMode runMode, string[] args) {
            RunningMode argsMode = GetTypeFromArgs(args);
            // The mode chosen by the arguments is toggled. For example, GUI|Background (0x03) with
            // no arguments drops Background, leaving 0x01, while None with "--prefs" becomes GUI.
            if (runMode.HasFlag(argsMode))
                runMode &= ~argsMode;
            else
                runMode |= argsMode;
            return runMode;
        }

    }

    #region Additional

    [Flags]
    public enum RunningMode : byte {
        None = 0x00,
        GUI = 0x01,
        Background = 0x02,
    }

    [Flags]
    public enum ToolsConflicted {
        None = 0x00,
        DoNotSleep = 0x01,
        PresentationMode = 0x02,
        SleepTimer = 0x04,
        /// <summary>
        /// Combines presentation mode and DoNotSleep, with the value 0x03.
        /// </summary>
        PMandDNS = PresentationMode | DoNotSleep,
    }
    #endregion

}
