using System.ComponentModel;

namespace CleanDrive
{
    /// <summary>
    /// Represents possible clean items.
    /// </summary>
    internal enum CleanItemsType
    {
        /// <summary>
        /// Occupied space by the recycle bin items.
        /// </summary>
        [Description("item_RecycleBin")]
        [CleanerType(typeof(RecycleBinCleaner))]
        [ItemTooltip("tip_RecycleBin")]
        [ItemColor("#FA4330")]
        [CheckVisibility(false)]
        RecycleBin,
        /// <summary>
        /// Occupied space by the user temp folder contents.
        /// </summary>
        [Description("item_UserTemp")]
        [CleanerType(typeof(UserTempCleaner))]
        [ItemTooltip("tip_UserTemp")]
        [ItemColor("#FBD32C")]
        [CheckVisibility(false)]
        UserTemp,
        /// <summary>
        /// Occupied space by the supported web-browers caches contents.
        /// </summary>
        [Description("item_BrowsersCaches")]
        [CleanerType(typeof(BrowsersCacheCleaner))]
        [ItemTooltip("tip_BrowsersCaches")]
        [ItemColor("#F9529D")]
        [CheckVisibility(false)]
        BrowsersCaches,
        /// <summary>
        /// Occupied space by the MS Office caches content.
        /// </summary>
        [Description("item_OfficeCaches")]
        [CleanerType(typeof(OfficeCacheCleaner))]
        [ItemTooltip("tip_OfficeCaches")]
        [ItemColor("#FAA325")]
        [CheckVisibility(false)]
        OfficeCaches,
        /// <summary>
        /// Occupied space by the supported messengers caches content.
        /// </summary>
        [Description("item_MessengersCaches")]
        [CleanerType(typeof(MessengerCacheCleaner))]
        [ItemTooltip("tip_MessengersCaches")]
        [ItemColor("#35BCF5")]
        [CheckVisibility(false)]
        MessengersCaches,
        /// <summary>
        /// Occupies space by the system temp folder contents.
        /// </summary>
        [Description("item_SystemTemp")]
        [CleanerType(typeof(SystemTempCleaner))]
        [ItemTooltip("tip_SystemTemp")]
        [ItemColor("#76DB52")]
        [CheckVisibility(false)]
        [NeedElevation(true)]
        SystemTemp,
        /// <summary>
        /// Occupied space by the system logs contents.
        /// </summary>
        [Description("item_SystemLogs")]
        [CleanerType(typeof(SystemLogsCleaner))]
        [ItemTooltip("tip_SystemLogs")]
        [ItemColor("#A985FA")]
        [CheckVisibility(false)]
        [NeedElevation(true)]
        SystemLogs,
        /// <summary>
        /// Occupied space by the iTunes temporary files contents.
        /// </summary>
        [Description("item_ItuneTempFiles")]
        [CleanerType(typeof(ITunesTempFilesCleaner))]
        [ItemTooltip("tip_tempFiles")]
        [ItemColor("#50b7a9")]
        [CheckVisibility(true)]
        iTunesTempFiles,
        /// <summary>
        /// Occupied space by the iOS device mobile applications.
        /// </summary>
        [Description("item_mobileApps")]
        [CleanerType(typeof(MobileApplicationCleaner))]
        [ItemTooltip("tip_mobileApps")]
        [ItemColor("#ffb6c1")]
        [CheckVisibility(true)]
        MobileApplications,
        /// <summary>
        /// Occupied space by the iOS device backups.
        /// </summary>
        [Description("item_iosDeviceBackups")]
        [CleanerType(typeof(iOSDeviceBackupsCleaner))]
        [ItemTooltip("tip_iosDeviceBackups")]
        [ItemColor("#7e084b")]
        [CheckVisibility(true)]
        iOSDeviceBackups,
        /// <summary>
        /// Occupied space by the old iOS software updates.
        /// </summary>
        [Description("item_OldiOSsoftwareUpdates")]
        [CleanerType(typeof(OldiOSsoftwareUpdatesCleaner))]
        [ItemTooltip("tip_OldiOSsoftwareUpdates")]
        [ItemColor("#bef0ff")]
        [CheckVisibility(true)]
        OldiOSsoftwareUpdates
    }
}
