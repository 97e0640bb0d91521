/*
 * Window that presents one suggested tool. prepareDialog fills the suggestion panel from the
 * tool's data. The cancel and accept handlers record why the window closed in CloseReason before
 * closing, so callers can read the outcome and the do-not-suggest checkbox afterwards. Other
 * closes leave CloseReason at its default, CloseWindow.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using ToolboxCommon;

namespace Agent.ToolSupport {
    /// <summary>
    /// Interaction logic for SuggestionDialog.xaml
    /// </summary>
    public partial class SuggestionDialog : AuxWindow {
        public SuggestionDialog() {
            InitializeComponent();
            acceptClose();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        internal enum CloseReasons { CloseWindow, Cancel, Accept }

        internal CloseReasons CloseReason { get; private set; }
        internal SuggestedToolBase CurrentTool { get; private set; }

        internal bool IsDoNotSuggestChecked {
            get { return suggestionPanel.IsDoNotSuggestChecked; }
            set { suggestionPanel.IsDoNotSuggestChecked = value; }
        }

        void cancelButtonClick() {
            CloseReason = CloseReasons.Cancel;
            Close();
        }

        void acceptButtonClick() {
            CloseReason = CloseReasons.Accept;
            Close();
        }

        internal void bringToFront() {
            // Background window cannot draw over Windows dialogs, so the dialog is shown as top for a while
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            // Before the window has a native source this is null and the method does nothing.
            if (source != null) {
                Topmost = true;
                // Sets topmost at the Win32 level as well and shows the window without moving or
                // resizing it; after one second Topmost is cleared so the dialog stops staying
                // above other windows.
                Win32Api.SetWindowPos(source.Handle, Win32Api.HWND_TOPMOST, 0, 0, 0, 0, Win32Api.SetWindowPosFlags.IgnoreResize | Win32Api.SetWindowPosFlags.IgnoreMove | Win32Api.SetWindowPosFlags.ShowWindow);
                Utils.performActionAfterTimeout(1000, () => { Topmost = false; });
            }
        }

        void closeClick() {
            Close();
        }

        void startDrag(object sender, MouseButtonEventArgs e) {
            DragMove();
        }

        internal void prepareDialog(SuggestedToolBase tool, IInfoItem ti) {
            CurrentTool = tool;
            // DlgText is a format string whose {0} receives the info item's Name.
            string promptText = string.Format(tool.ToolData.DlgText, ti.Name);
            suggestionPanel.prepareDialog(tool.ToolData.DlgTitle, promptText, tool.ToolData.DlgImgResource,
                Properties.Strings.adDoNotAgain, Properties.Strings.close, Properties.Strings.adShowMe);
        }

        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            // Runs here because the native window handle exists only from this point.
            WindowTweaks.enableWindowBlur(this);
        }
    }
}
