using Microsoft.Win32;

namespace CaptureCommon
{
    public static class CaptureHelper
    {
        /// <summary>
        /// True when the Windows sketch app is there, i.e. its ms-screensketch protocol is registered.
        /// </summary>
        public static bool IsSketchSupported()
        {
            using (var key = Registry.ClassesRoot.OpenSubKey("ms-screensketch"))
                return key != null;
        }
    }
}
