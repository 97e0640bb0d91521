/*
 * Which part of a notification was clicked, and which sound it plays.
 */
namespace ToolboxCommon.Notifications {
    public enum ClickType {
        Toast,
        ActionButton,
        OtherButton
    }

    public enum Audio {
        Default,
        NoSound,
        Reminder
    }
}
