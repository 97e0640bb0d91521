/*
 * Restores files from the Recycle Bin by their original paths. Restore opens the shell folder
 * through Shell.Application and rebuilds each bin item's original path. For each requested path,
 * it collects the first item whose original location is free, and RestoreVerb then runs
 * CallShellItemVerb on each collected item. That method uses the Win32 and COM interop declared
 * here: it builds a shell item from the path, binds its context-menu handler, fills a popup menu,
 * finds the entry whose verb matches, and invokes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FindDuplicates
{
    public class Undelete
    {
        /// <summary>
        /// Context-menu flag for a default menu, and the GetCommandString flag that asks for the
        /// Unicode verb name.
        /// </summary>
        const int CMF_NORMAL = 0x00000000;
        const int GCS_VERBW = 0x00000004;        

        /// <summary>
        /// Methods must stay in the native vtable order, since COM calls go by slot position.
        /// </summary>
        [ComImport]
        [Guid("000214e4-0000-0000-c000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IContextMenu
        {
            [PreserveSig]
            int QueryContextMenu(IntPtr hmenu, int iMenu, int idCmdFirst, int idCmdLast, int uFlags);
            [PreserveSig]
            int InvokeCommand([In] ref CMINVOKECOMMANDINFO pici);
            [PreserveSig]
            int GetCommandString(int idCmd, int uFlags, IntPtr pwReserved,[MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMax);
        }

        /// <summary>
        /// Declares only BindToHandler, the first method of the native interface and the only one
        /// this class calls.
        /// </summary>
        [ComImport]
        [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IShellItem
        {
            [PreserveSig]
            int BindToHandler(IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid bhid, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,out IContextMenu ppv);
        }
        /// <summary>
        /// Managed mirror of the shell's invoke structure; cbSize must be set to its marshaled size
        /// before InvokeCommand is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CMINVOKECOMMANDINFO
        {
            public int cbSize;
            public int fMask;
            public IntPtr hwnd;
            /// <summary>
            /// Holds either a verb string pointer or a small integer command offset; this class
            /// stores the menu id here.
            /// </summary>
            public IntPtr lpVerb;

            public string lpParameters;

            public string lpDirectory;

            public int nShow;
            public int dwHotKey;
            public IntPtr hIcon;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr CreatePopupMenu();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint DestroyMenu(IntPtr hMenu);

        [DllImport("user32.dll")]
        private static extern int GetMenuItemCount(IntPtr hMenu);

        [DllImport("user32.dll")]
        private static extern int GetMenuItemID(IntPtr hMenu,int nPos);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int SHCreateItemFromParsingName(
        string path,
        IntPtr pbc,
        [MarshalAs(UnmanagedType.LPStruct)]Guid riid,
        out IShellItem item);

        /// <summary>
        /// Returns the folder from the shell's NameSpace call with 10, which the rest of this class
        /// reads as the Recycle Bin.
        /// </summary>
        private static dynamic getShell()
        {
            var shellAppType = Type.GetTypeFromProgID("Shell.Application");
            var shell        = Activator.CreateInstance(shellAppType);
            return shellAppType.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { 10 });
        }

        /// <summary>
        /// When the shown name lacks the stored item's extension, that extension is appended;
        /// "report" with an item path ending in ".txt" becomes "report.txt" before it is joined to
        /// the original folder.
        /// </summary>
        private static string RetrievePathOfRecycleItem(dynamic recycler, dynamic recycleItem)
        {
            string fileName = recycler.GetDetailsOf(recycleItem, 0); // Original file name
            string nameExt = Path.GetExtension(fileName);
            string actualExt = Path.GetExtension(recycleItem.Path);
            if(nameExt != actualExt)
            {
                fileName += actualExt;
            }
            string recyclePath = Path.Combine(recycler.GetDetailsOf(recycleItem, 1), fileName); // Retrieve file location, then form path to file in its original location
            return recyclePath.ToLower(); // This is not case sensitive, so make lower for string comparison
        }

        /// <summary>
        /// Returns the number of files restored; allRestored is true only when every requested file
        /// was found, its location was free and its restore verb succeeded. Any exception is logged
        /// and yields 0 with allRestored false, and the shell folder is released in every case.
        /// </summary>
        public static int Restore(List<string> files, out bool allRestored)
        {
            allRestored = false;
            bool localAllRestored = true;
            dynamic recycler = null;
            try
            {
                recycler = getShell();
                var recycleItems = new List<dynamic>();
                var matchedPaths = new HashSet<string>();
                dynamic items = recycler.Items();

                // Loop through entire collection of files in the Recycle Bin
                for (int i = 0; i < items.Count; i++)
                {
                    // Stops scanning once one bin item has been collected for each requested path.
                    if(recycleItems.Count == files.Count)
                        break;

                    dynamic recycleItem = items.Item(i);
                    if (recycleItem != null)
                    {
                        // Retrieve full path of file (original path + name, including extension)
                        string fullFilePath = RetrievePathOfRecycleItem(recycler, recycleItem);
                        // Only the first deleted copy of a path is taken, so each requested path
                        // counts once toward the stop.
                        if (files.Exists(x=> x.Equals(fullFilePath, StringComparison.CurrentCultureIgnoreCase)) && matchedPaths.Add(fullFilePath))
                        {
                            try
                            {
                                // A path already taken on disk is matched but not collected, and
                                // since matchedPaths already holds it, later bin copies of that
                                // path are not tried either.
                                if(!new System.IO.FileInfo(fullFilePath).Exists)
                                {
                                    recycleItems.Add(recycleItem);
                                }
                                else
                                {
                                    localAllRestored = false;
                                }
                            }
                            catch
                            {
                                localAllRestored = false;
                            }
                        }
                    }
                }

                int count = RestoreVerb(recycler, files, recycleItems, out allRestored);
                allRestored &= localAllRestored;
                return count;
            }
            catch (Exception ex)
            {
                ToolboxCommon.Logging.PTLog("An exception occurred on restoring: {0}", ex);
                return 0;
            }
            finally
            {
                if (recycler != null)
                    Marshal.FinalReleaseComObject(recycler);
            }
        }

        /// <summary>
        /// Checks again that each original location is still free, invokes the "undelete" verb and
        /// counts the successes; allRestored also turns false when the count differs from the
        /// number requested, so 3 requested with 2 restored returns 2 and false.
        /// </summary>
        static int    RestoreVerb(dynamic Recycler, List<string> filesToRestore, List<dynamic> recycleItems, out bool allRestored)
        {
            allRestored = true;
            int      restored = 0;
            foreach (var item in recycleItems)
            {
                var itemFile = new System.IO.FileInfo(RetrievePathOfRecycleItem(Recycler, item));
                if (!itemFile.Exists)
                {
                    if (!CallShellItemVerb(item.Path, "undelete")) // Invoke restore verb on the file
                    {
                        allRestored = false; // Indicates that a file could not be restored
                    }
                    else
                    {
                        ++restored;
                    }
                }
            }
            if (filesToRestore.Count != restored)
            {
                allRestored = false;
            }
            return restored; // Return the number of files restored 
        }

        /// <summary>
        /// Returns true only when the verb was found and InvokeCommand returned 0; a null path
        /// returns false, and negative HRESULTs are thrown as Win32Exception, logged and reported
        /// as false.
        /// </summary>
        public static bool CallShellItemVerb(string parsingPath, string verb)
        {
            IntPtr         menu    = IntPtr.Zero;
            try
            {
                if (parsingPath == null)
                    return false;
                IShellItem shellItem;
                int pathRetVal = SHCreateItemFromParsingName(parsingPath, IntPtr.Zero, typeof(IShellItem).GUID, out shellItem);
                if (pathRetVal < 0)
                {
                    throw new Win32Exception(pathRetVal);
                }
                IContextMenu contextMenu;
                // Handler GUID passed to BindToHandler to obtain the item's IContextMenu.
                Guid bhidGuid = new Guid("{3981e225-f559-11d3-8e3a-00c04f6837d5}");
                int shellRetVal = shellItem.BindToHandler(IntPtr.Zero, bhidGuid, typeof(IContextMenu).GUID, out contextMenu);
                if(shellRetVal < 0)
                {
                    throw new Win32Exception(shellRetVal);
                }
                menu = CreatePopupMenu();
                // With idCmdFirst set to 0, each menu item id equals the command offset that
                // InvokeCommand later accepts.
                int menuPopResult = contextMenu.QueryContextMenu(menu, 0, 0, -1 , CMF_NORMAL);
                if(menuPopResult < 0)
                {
                    throw new Win32Exception(menuPopResult);
                }

                // Retrieve number of items in the menu (restore verb isn't always first and could be anywhere in the menu list)
                int count = GetMenuItemCount(menu);
                int id = -1;
                // The loop ends at the first item whose verb matches, or after the last item.
                for (int i = 0; id < 0 && (i < count); i++)
                {
                    id = GetMenuItemID(menu, i);
                    if (id >= 0) // A negative id indicates that the menu item is a popup
                    {
                        var verbBuilder = new StringBuilder(256);
                        contextMenu.GetCommandString(id, GCS_VERBW, IntPtr.Zero, verbBuilder, verbBuilder.Capacity);
                        // Only the menu's verb is lowercased, so callers must pass verb in lower
                        // case.
                        if(verbBuilder.ToString().ToLower() != verb)
                        {
                            id = -1;
                        }
                    }
                }

                if (id < 0)
                {
                    DestroyMenu(menu);
                    return false;
                }

                CMINVOKECOMMANDINFO invoke = new CMINVOKECOMMANDINFO();
                invoke.cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFO));
                // The id is passed as an integer command offset in lpVerb instead of a string
                // pointer.
                invoke.lpVerb = new IntPtr(id);
                int invokeResult = contextMenu.InvokeCommand(ref invoke);
                if(invokeResult < 0)
                {
                    throw new Win32Exception(invokeResult);
                }
                DestroyMenu(menu);
                return invokeResult == 0;
            }
            catch (Exception ex)
            {
                ToolboxCommon.Logging.PTLog("Restoring file {0} was unsuccessful {1}", parsingPath, ex);
                // The menu is also destroyed on the failure path.
                DestroyMenu(menu);
                return false;
            }
        }
    }
}
