/*
 * Shows the shell's file-open dialog rooted at the apps folder, so the user can pick an installed
 * app even when it is not a plain file. From the chosen item it builds an ExceptionApp with the
 * app model ID, target path, display name and a 48x48 icon. GetAppsFolderPath resolves the folder
 * to a shell item. ShowDialog drives the COM dialog and maps its result code to Cancel, Abort or
 * OK. getStringProp reads each string property and gives null on failure. The dialog's COM object
 * is released on every return path.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ToolboxCommon;
using Int32Rect = System.Windows.Int32Rect;

namespace CloseApps
{
    public static class VirtualFileDialog
    {
        private const uint RESULT_OK = 0;
        /// <summary>
        /// Show returns this code when the user closes the dialog without choosing; it is checked
        /// separately so the caller gets Cancel rather than Abort.
        /// </summary>
        private const uint RESULT_CANCELLED = 0x800704C7;

        private static ShellInterfaces.IShellItem GetAppsFolderPath()
        {
            var IID_IShellItem = new Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe");
            var bindCtx = IntPtr.Zero;
            ShellInterfaces.IShellItem shellItem;

            // shell:appsfolder is the shell's virtual folder that lists installed apps.
            ShellInterfaces.SHCreateItemFromParsingName("shell:appsfolder", bindCtx, IID_IShellItem, out shellItem);

            return shellItem;
        }

        public static DialogResult ShowDialog(out ExceptionApp exceptionApp)
        {
            var shellItem = GetAppsFolderPath();

            // Created before the dialog opens, so the Cancel and Abort returns still hand back an
            // empty ExceptionApp, unlike the traditional dialog, which leaves it null.
            exceptionApp = new ExceptionApp();

            var window = ShellInterfaces.GetActiveWindow();

            var fileOpenDialog = (ShellInterfaces.IFileOpenDialog)new ShellInterfaces.FileOpenDialog();

            try
            {
                fileOpenDialog.SetFolder(shellItem);
                // ALLNONSTORAGEITEMS allows picking entries that are not files on disk; the other
                // flags keep the pick out of recent items, hide pinned places and leave the
                // process's current directory unchanged.
                fileOpenDialog.SetOptions(
                    ShellInterfaces.FOS.ALLNONSTORAGEITEMS |
                    ShellInterfaces.FOS.DONTADDTORECENT |
                    ShellInterfaces.FOS.HIDEPINNEDPLACES |
                    ShellInterfaces.FOS.NOCHANGEDIR);

                var result = fileOpenDialog.Show(window);
                if (result == RESULT_CANCELLED)
                {
                    return DialogResult.Cancel;
                }

                if (result != RESULT_OK)
                {
                    return DialogResult.Abort;
                }

                ShellInterfaces.IShellItem fileItem = null;
                fileOpenDialog.GetResult(out fileItem);
                if (fileItem == null)
                {
                    return DialogResult.Abort;
                }

                // ReSharper disable once SuspiciousTypeConversion.Global
                if (!(fileItem is ShellInterfaces.IShellItem2))
                {
                    return DialogResult.Abort;
                }

                // IShellItem2 is required because getStringProp reads properties through its
                // GetString.
                var fileItem2 = fileItem as ShellInterfaces.IShellItem2;

                // get properties
                var modelId = getStringProp(fileItem2, ShellInterfaces.PKEY_AppUserModel_ID);
                var path = getStringProp(fileItem2, ShellInterfaces.PKEY_Link_TargetParsingPath);
                var displayName = getStringProp(fileItem2, ShellInterfaces.PKEY_ItemNameDisplay);

                // get icon
                IntPtr hBitmap = IntPtr.Zero;
                var siio = ShellInterfaces.SIIGBF.ICONONLY;
                // The same item is queried for its image factory, and ICONONLY asks for the icon
                // instead of a thumbnail.
                var imageFactory = (ShellInterfaces.IShellItemImageFactory)fileItem;
                var size = new ShellInterfaces.SIZE(48, 48);
                imageFactory.GetImage(size, siio, out hBitmap);
                const int WIDTH = 48;
                const int HEIGHT = 48;

                // Converts the native bitmap handle into a WPF BitmapSource sized to 48x48.
                BitmapSource iconSource = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight(WIDTH, HEIGHT));

                exceptionApp.AddExceptionApp(modelId, displayName, path, iconSource);

                return DialogResult.OK;
            }
            finally
            {
                Marshal.ReleaseComObject(fileOpenDialog);
            }
        }

        private static string getStringProp(ShellInterfaces.IShellItem2 item, ShellInterfaces.PROPERTYKEY key)
        {
            var ptr = IntPtr.Zero;
            try
            {
                ptr = item.GetString(ref key);
                // GetString returns a COM-allocated Unicode buffer; it is copied into a managed
                // string here, before finally frees it.
                return Marshal.PtrToStringUni(ptr);
            }
            catch (Exception ex)
            {
                // The log names the key by its format ID and property ID, and the method then
                // returns null.
                Logging.LOGEXT($"Failed to get: {key.fmtid}:{key.pid}, {ex.Message}");
            }
            finally
            {
                // If GetString threw, ptr is still zero, and freeing a zero pointer does nothing.
                Marshal.FreeCoTaskMem(ptr);
            }
            return null;
        }
    }
}
