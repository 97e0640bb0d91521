/*
 * Supplies the Archive tool's texts to shared ArchiveCommon code. It maps each CommonStrings value
 * to a localized resource string, or to a pack URI for the app icon.
 */
using ArchiveCommon;

namespace Archive
{
    class ArchiveStringsKeeper : StringsKeeper
    {
        public string getByEnum(CommonStrings str)
        {
            switch (str)
            {
                case (CommonStrings.completed):
                    return Properties.Strings.completed;
                case (CommonStrings.failed):
                    return Properties.Strings.failed;
                case (CommonStrings.failedToProcess):
                    return Properties.Strings.failedToProcess;
                case (CommonStrings.finishedWithErrors):
                    return Properties.Strings.finishedWithErrors;
                case (CommonStrings.archiveInProgress):
                    return Properties.Strings.archivePercentMsg;
                case (CommonStrings.appIcon):
                    return "pack://application:,,,/Archive;component/Images/appIcon.ico";
                case (CommonStrings.toolName):
                    return Properties.Strings.toolName;
            }
            // Any CommonStrings value without a case here yields an empty string rather than an
            // error.
            return "";
        }
    }
}
