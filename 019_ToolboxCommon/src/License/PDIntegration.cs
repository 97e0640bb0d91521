/*
 * Detects whether the program runs inside a Parallels Desktop virtual machine. getLicense returns
 * None when the DisablePDChecking DWORD under CommonDefines.ElratixRegPath in HKEY_CURRENT_USER
 * equals 1, when the prl_tg device cannot be opened, or when the BIOS is not reported as a
 * Parallels one; otherwise it returns UndefinedButExistent.
 */
using System;
using System.Runtime.InteropServices;

using ToolboxCommon;

namespace ToolboxCommon.License
{
    /// <summary>
    /// Parallels Desktop VM integration (mainly Toolgate driver usage)
    /// </summary>
    static class PDIntegration
    {
        /// <summary>
        /// Standard Win32 access, share, disposition and attribute values for CreateFile.
        /// </summary>
        const uint GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000, OPEN_EXISTING = 3, FILE_SHARE_READ = 1, FILE_SHARE_WRITE = 2, FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport ("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr pSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        public static PDLicenseResult getLicense()
        {
            using (var parallelsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey (CommonDefines.ElratixRegPath))
            {
                if (parallelsKey != null)
                {
                    var disablePdChecking = parallelsKey.GetValue ("DisablePDChecking") as int?;
                    if (disablePdChecking == 1)
                    {
                        Logging.PTLog ("Parallels Desktop checking disabled");
                        return PDLicenseResult.None;
                    }
                }
            }
            // Opening the device for read and write serves as a presence test; the handle is not
            // used further here.
            IntPtr hToolgate = CreateFile("\\\\.\\prl_tg", GENERIC_READ | GENERIC_WRITE, OPEN_EXISTING, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
            // CreateFile reports failure as INVALID_HANDLE_VALUE; a zero handle is rejected as
            // well.
            if (hToolgate == IntPtr.Zero || hToolgate == Win32Api.INVALID_HANDLE_VALUE)
            {
                Logging.PTLogExt("Parallels Toolgate unavailable");
                return PDLicenseResult.None;
            }
            // Reached only when the device opened, so the BIOS query runs only then.
            if (!ComputerInfo.IsParallelsVirtualMachineBios())
            {
                Logging.PTLogExt("Not Parallels BIOS - we're working not inside Virtual machine");
                return PDLicenseResult.None;
            }
            return PDLicenseResult.UndefinedButExistent;
        }
    }
}
