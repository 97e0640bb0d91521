/*
 * Defines a time-triggered suggestion for the unit converter. The data class supplies the dialog
 * text and image plus fourteen-day first and later delays. SuggestedUnitConverter.updateState
 * shows the dialog once the base check passes and NextDateToDetect lies in the past.
 */
using System;
using System.Windows;

namespace Agent.ToolSupport {
    class UnitConverterSuggestionData : SuggestedToolData {
        internal override string ItemId {
            get { return "UnitConverter"; }
        }

        internal override string DlgTitle {
            get { return Properties.Strings.adUnitConverterTitle; }
        }

        internal override string DlgText {
            get { return Properties.Strings.adUnitConverterText; }
        }

        internal override string DlgImgResource {
            get {
                return "pack://application:,,,/ObvitorToolbox;component/Images/adUnitConverter.png";
            }
        }

        /// <summary>
        /// The first delay and the later delay are both fourteen days.
        /// </summary>
        internal override TimeSpan FirstDelayInterval {
            get { return TimeSpan.FromDays(14); }
        }

        internal override TimeSpan LaterDelayInterval {
            get { return TimeSpan.FromDays(14); }
        }

        internal override bool IsTimeTriggered {
            get { return true; }
        }
    }

    class SuggestedUnitConverter :SuggestedTool<SuggestedToolPreferences> {
        internal SuggestedUnitConverter() : base(new UnitConverterSuggestionData()) { }

        internal override bool updateState() {
            if (!base.updateState()) {
                return false;
            }

            // Compared in UTC; while the date is still in the future nothing is shown, yet the
            // method still returns true.
            if (NextDateToDetect < DateTime.UtcNow) {
                validateAndShowDialog();
            }

            return true; 
        }
    }

}
