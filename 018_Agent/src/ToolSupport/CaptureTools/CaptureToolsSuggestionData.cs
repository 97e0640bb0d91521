/*
 * Supplies the fixed data for the capture-tools suggestion: the three tool IDs, the suggestion and
 * item identifiers, and the dialog's localized title, text and packed image resource.
 */
using ToolboxCommon;
using System.Windows;

namespace Agent.ToolSupport.CaptureTools {
    class CaptureToolsSuggestionData : SuggestedToolData {
        /// <summary>
        /// Watcher.updateDoNotSuggest checks these IDs against the executed-tools set, and
        /// Watcher.onLaunchTool compares the same three IDs as literals.
        /// </summary>
        internal static readonly string[] Tools = new string[] { "CaptureArea", "CaptureScreen", "CaptureWindow" };
        internal override InfoItemType ItemType { get { return InfoItemType.Tool; } }
        internal override string SuggestionID { get { return "CaptureTools"; } }
        internal override string ItemId { get { return "CaptureArea"; } }

        internal override string DlgTitle {
            get { return Properties.Strings.adCaptureTitle; }
        }

        internal override string DlgText {
            get { return Properties.Strings.adCaptureText; }
        }

        internal override string DlgImgResource {
            get {
                return "pack://application:,,,/ObvitorToolbox;component/Images/adCaptureTools.png";
            }
        }
    }
}
