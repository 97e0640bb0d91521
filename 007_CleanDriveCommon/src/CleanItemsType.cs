/*
 * Defines the twelve categories of items the cleaner can handle. Attributes on each member attach
 * the metadata for that category: a Description string, the cleaner class that handles it, a base
 * and hover colour, a tooltip string, a CheckVisibility flag and, for some members, NeedElevation.
 * The static using lets the attribute names resolve through CleanerBase, which includes any
 * attribute types nested inside it.
 */
using System.ComponentModel;
using static CleanDriveCommon.CleanerBase;

namespace CleanDriveCommon
{
    /// <summary>
    /// No member has an explicit value, so values follow declaration order from RecycleBin = 0 to
    /// OldiOSsoftwareUpdates = 11. Inserting or reordering members shifts the numbers of every
    /// member after that point.
    /// </summary>
    public enum CleanItemsType
    {
        /// <summary>
        /// Each hover colour is a lighter shade of its base colour; for example, red goes from
        /// #fc0008 to #ff5459.
        /// </summary>
        [Description("item_RecycleBin")]
        [CleanerType(typeof(RecycleBinCleaner))]
        [ItemColor("#fc0008")]
        [ItemHoverColor("#ff5459")]
        [ItemTooltip("tip_RecycleBin")]
        [CheckVisibility(false)]
        RecycleBin,

        [Description("item_UserTemp")]
        [CleanerType(typeof(UserTempCleaner))]
        [ItemColor("#ffa900")]
        [ItemHoverColor("#fdc049")]
        [ItemTooltip("tip_UserTemp")]
        [CheckVisibility(false)]
        UserTemp,

        [Description("item_BrowsersCaches")]
        [CleanerType(typeof(BrowsersCacheCleaner))]
        [ItemColor("#fedc00")]
        [ItemHoverColor("#ffe74c")]
        [ItemTooltip("tip_BrowsersCaches")]
        [CheckVisibility(false)]
        BrowsersCaches,

        [Description("item_OfficeCaches")]
        [CleanerType(typeof(OfficeCacheCleaner))]
        [ItemColor("#00d05d")]
        [ItemHoverColor("#42df88")]
        [ItemTooltip("tip_OfficeCaches")]
        [CheckVisibility(false)]
        OfficeCaches,

        [Description("item_MessengersCaches")]
        [CleanerType(typeof(MessengerCacheCleaner))]
        [ItemColor("#00bac6")]
        [ItemHoverColor("#32bbc4")]
        [ItemTooltip("tip_MessengersCaches")]
        [CheckVisibility(false)]
        MessengersCaches,

        [Description("item_DownloadsFolder")]
        [CleanerType(typeof(DownloadsFolderCleaner))]
        [ItemColor("#4b93f5")]
        [ItemHoverColor("#70a8f5")]
        [ItemTooltip("tip_DownloadsFolder")]
        [CheckVisibility(false)]
        DownloadsFolder,

        /// <summary>
        /// SystemTemp and SystemLogs are the only members marked NeedElevation(true); the other ten
        /// members do not carry that attribute.
        /// </summary>
        [Description("item_SystemTemp")]
        [CleanerType(typeof(SystemTempCleaner))]
        [ItemColor("#8656eb")]
        [ItemHoverColor("#a482ec")]
        [ItemTooltip("tip_SystemTemp")]
        [CheckVisibility(false)]
        [NeedElevation(true)]
        SystemTemp,

        [Description("item_SystemLogs")]
        [CleanerType(typeof(SystemLogsCleaner))]
        [ItemColor("#cf56eb")]
        [ItemHoverColor("#d679eb")]
        [ItemTooltip("tip_SystemLogs")]
        [CheckVisibility(false)]
        [NeedElevation(true)]
        SystemLogs,

        #region mobile
        /// <summary>
        /// The four members in this region are the only ones with CheckVisibility(true); the eight
        /// members above it all pass false.
        /// </summary>
        [Description("item_ItuneTempFiles")]
        [CleanerType(typeof(ITunesTempFilesCleaner))]
        [ItemColor("#FFA3C6")]
        [ItemHoverColor("#FFABCB")]
        [ItemTooltip("tip_tempFiles")]
        [CheckVisibility(true)]
        iTunesTempFiles,

        [Description("item_mobileApps")]
        [CleanerType(typeof(MobileApplicationCleaner))]
        [ItemColor("#FFD7A3")]
        [ItemHoverColor("#FFDFB6")]
        [ItemTooltip("tip_mobileApps")]
        [CheckVisibility(true)]
        MobileApplications,

        [Description("item_iosDeviceBackups")]
        [CleanerType(typeof(iOSDeviceBackupsCleaner))]
        [ItemColor("#A3DBFF")]
        [ItemHoverColor("#B5E2FF")]
        [ItemTooltip("tip_iosDeviceBackups")]
        [CheckVisibility(true)]
        iOSDeviceBackups,

        /// <summary>
        /// As the last member, this has the value 11.
        /// </summary>
        [Description("item_OldiOSsoftwareUpdates")]
        [CleanerType(typeof(OldiOSsoftwareUpdatesCleaner))]
        [ItemColor("#B4A3FF")]
        [ItemHoverColor("#C9BDFF")]
        [ItemTooltip("tip_OldiOSsoftwareUpdates")]
        [CheckVisibility(true)]
        OldiOSsoftwareUpdates,
        #endregion
    }
}
