/*
 * Resolves Windows known folders with SHGetKnownFolderPath. On failure it logs the error code and
 * returns an empty string. FoldersPaths is filled once, when the type is initialized, in the same
 * order as FoldersGuids.
 */
using System;
using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    public static class KnownFoldersInfo
    {
        public static string getPath(Guid specFodler)
        {
            IntPtr pszPath;
            uint flags = 0;
            // A zero token asks for the current user's folder.
            IntPtr hToken = new IntPtr(0);
            int res = Win32Api.SHGetKnownFolderPath(specFodler, flags, hToken, out pszPath);
            // A non-negative HRESULT means success.
            if (res >= 0)
                return Marshal.PtrToStringUni(pszPath);

            Logging.PTLog("Unable to retrieve the known folder path for {0}. Error {1}", specFodler, res);
            return "";
        }

        public static readonly Guid[] FoldersGuids = new Guid[]
        //  Desktop                                 Documents                               Downloads                               Pictures                                Videos
        {   new Guid("{B4BFCC3A-DB2C-424C-B029-7FE99A87C641}"), new Guid("{FDD39AD0-238F-46AF-ADB4-6C85480369C7}"), new Guid("{374DE290-123F-4565-9164-39C4925E467B}"), new Guid("{33E28130-4E1E-4676-835A-98395C3BC3BB}"), new Guid("{18989B1D-99B5-455B-841C-AB7C74E4DDFC}")};

        /// <summary>
        /// Static fields are initialized in text order, so FoldersGuids is already set when this
        /// array is built.
        /// </summary>
        public static readonly string[] FoldersPaths = new string[] { getPath(FoldersGuids[0]), getPath(FoldersGuids[1]), getPath(FoldersGuids[2]), getPath(FoldersGuids[3]), getPath(FoldersGuids[4]) };
    }
}
