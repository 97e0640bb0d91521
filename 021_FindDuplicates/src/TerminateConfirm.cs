using System.Windows;
using ToolboxCommon.Controls;
using FindDuplicates.Properties;

namespace FindDuplicates
{
    /// <summary>
    /// The confirmations of the tool (stop the search, move to the Recycle Bin) and its plain
    /// messages. cancel() closes the box that is open, as when the work it asks about ends first;
    /// the box then answers no.
    /// </summary>
    static class TerminateConfirm
    {
        private static MsgBox _box;

        internal static bool show()
        {
            return show(Strings.terminateMsg, Strings.toolName, ToolboxCommon.Properties.Strings.btnCancel);
        }

        internal static bool show(string msg, string title, string cancelText)
        {
            return showBox(new MsgBox { Message = msg, MessageTitle = title, Buttons = MsgBoxButton.OK, CancellationActionName = cancelText });
        }

        internal static void showWithoutActions(string msg)
        {
            showBox(new MsgBox { Message = msg, MessageTitle = Strings.toolName, Buttons = MsgBoxButton.OK });
        }

        internal static void cancel()
        {
            _box?.Close();
        }

        private static bool showBox(MsgBox box)
        {
            if (App.MainWnd != null && App.MainWnd.IsVisible)
            {
                box.Owner = App.MainWnd;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            _box = box;
            box.ShowDialog();
            _box = null;
            return box.Result == MsgBoxResult.DefaultAction;
        }
    }

    /// <summary>
    /// Tells how many files could not be moved to the Recycle Bin; true when the user retries.
    /// </summary>
    class RemoveErrorWnd : MsgBox
    {
        internal bool show(int errorCount)
        {
            Message = ToolboxCommon.Pluralize.Format("removeErrorMsg", errorCount);
            MessageTitle = Strings.toolName;
            HintIcon = MsgBoxImage.Error;
            ActionName = Strings.retry;
            CancellationActionName = ToolboxCommon.Properties.Strings.close;
            ShowDialog();
            return Result == MsgBoxResult.DefaultAction;
        }
    }
}
