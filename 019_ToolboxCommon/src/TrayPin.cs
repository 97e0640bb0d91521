/*
 * Creates an ExplorerCOM.TrayNotifyPinner for the given executable name and calls its pin method.
 */
namespace ToolboxCommon
{
    public static class TrayPin
    {
        public static void PinApp(string exeName)
        {
            var pinner = new ExplorerCOM.TrayNotifyPinner(exeName);
            pinner.pin();
        }
    }
}
