using System;
using System.Runtime.InteropServices;
using ToolboxCommon;

namespace FindDuplicates
{
    /// <summary>
    /// Moves files to the Recycle Bin through the shell, with no dialog; a failure is reported to
    /// the caller, which shows it.
    /// </summary>
    static class FileOperation
    {
        private const uint FO_DELETE = 0x0003;
        private const ushort FOF_SILENT = 0x0004;
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        private const ushort FOF_ALLOWUNDO = 0x0040;
        private const ushort FOF_NOERRORUI = 0x0400;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        internal static bool moveToRecycleBin(string path)
        {
            try
            {
                // The list of names ends with a second null.
                var op = new SHFILEOPSTRUCT { wFunc = FO_DELETE, pFrom = path + "\0\0",
                                              fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_NOERRORUI | FOF_SILENT };
                return SHFileOperation(ref op) == 0 && !op.fAnyOperationsAborted;
            }
            catch (Exception ex)
            {
                Logging.LOG($"Moving {path} to the Recycle Bin failed: {ex}");
                return false;
            }
        }
    }
}
