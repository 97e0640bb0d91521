/*
 * Shared names and registry paths for the Toolbox tools. Every member is a static readonly value,
 * so there is nothing to set up.
 */
namespace ToolboxCommon
{
    public static class CommonDefines
    {
        public static readonly string DefaultCommChannel = "Toolbox.Communication.Channel";
        public static readonly int DefaultCommConnectionsCount = 20;

        /// <summary>
        /// Registry paths are relative to a hive; CEP opens them under HKEY_LOCAL_MACHINE.
        /// </summary>
        public static readonly string ElratixRegPath = @"SOFTWARE\Elratix\";
        /// <summary>
        /// The key from which CEP reads the Store, Source and UrlRef values and on which
        /// CEPPreferences bases its key. ElratixToolboxRegPath holds the same text.
        /// </summary>
        public static readonly string ToolsRegPath = @"SOFTWARE\Elratix\Elratix Toolbox";
        public static readonly string ToolsRegSubPath = "Tools";

        public static readonly string UpdateKeyDefault = "update_url_win";

        public static readonly string ResourceFolderName = "Resources";
        public static readonly string AppDataFolderName = "ElratixToolbox";

        /// <summary>
        /// Registry value names.
        /// </summary>
        public static readonly string RegToolsAllowed = "AllowedTools";
        public static readonly string RegToolsName = "BusinessToolSet";

        public static readonly string DefaultStartMenuPath = "Elratix Toolbox";

        public static readonly string ElratixToolboxRegPath = @"SOFTWARE\Elratix\Elratix Toolbox";

        public static readonly string ElratixDownloadVideoRegPath = @"SOFTWARE\Elratix\Elratix Download Video";
        public static readonly string ElratixConvertVideoRegPath = @"SOFTWARE\Elratix\Elratix Convert Video";
        public static readonly string ElratixHideDesktopRegPath = @"SOFTWARE\Elratix\Elratix Hide Desktop";
        public static readonly string ElratixDoNotSleepRegPath = @"SOFTWARE\Elratix\Elratix Do Not Sleep";

        public static readonly string RECORDING_TOOLS_ID = "{B2ABF5D2-15B5-4F35-A9D2-80E9ED09AB46}.RecordTools";

        /// <summary>
        /// Resolves to SOFTWARE\Elratix\Elratix Toolbox\Tools\Updater.
        /// </summary>
        public static readonly string UpdaterPrefsKey = CommonDefines.ToolsRegPath + "\\" + ToolsRegSubPath + "\\Updater";
        /// <summary>
        /// The value name that CEP.makeUrlRefInfo reads under ToolsRegPath to build the
        /// url_campaign element.
        /// </summary>
        public static readonly string UrlRefKeyName = "UrlRef";
        public static readonly string UrlRefLinkReg = "UrlRefLink";
    }
}
