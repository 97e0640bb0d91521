/*
 * Stores and resolves the output folder that one tool writes into, kept as a string in the
 * SaveFolder dependency property. A value is either "#n", an index into the shared folders table,
 * or a literal path. That table holds five shell folders plus the iTunes and original-location
 * entries. The static constructor fills it once from shell known-folder lookups. Each instance
 * picks its default folder and its offered folders by its PreferencesOutputFolders kind, and
 * migrates an empty value from old settings when it is built. Every read calls load() and then
 * prepareFolderId, which maps the stored value to an id and can create the folder, check that it
 * exists and check Modify rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Runtime.InteropServices;
using System.Drawing;
using ToolboxCommon.Controls;
using System.ComponentModel;

namespace ToolboxCommon
{
    /// <summary>
    /// Each instance is bound to one PreferencesOutputFolders kind, fixed in the constructor. That
    /// kind selects its default folder, its offered folders and which old setting it migrates.
    /// </summary>
    public class FolderPreferences : ToolPreferences
    {
        public static readonly string ITunesExeName = "iTunes.exe";
        public bool ITunesAllowed { get; set; }
        private PreferencesOutputFolders _folderType;

        /// <summary>
        /// Seeded with all seven keys, so Count is 7 from the start. knownFolderRegFormat and
        /// getKnownFolderPath use that count as the upper bound for ids. C# runs this initializer
        /// before the static constructor body, so InitFoldersDict always finds the keys present.
        /// </summary>
        public static Dictionary<KnownFolders, FolderInfo> folders { get; private set; } = new Dictionary<KnownFolders, FolderInfo>()
        {
            { KnownFolders.Desktop, default(FolderInfo)},
            { KnownFolders.Documents, default(FolderInfo)},
            { KnownFolders.Downloads, default(FolderInfo)},
            { KnownFolders.Pictures, default(FolderInfo)},
            { KnownFolders.Videos, default(FolderInfo)},
            { KnownFolders.ITunes, default(FolderInfo)},
            { KnownFolders.Original, default(FolderInfo)},
        };

        static FolderPreferences()
        {
            InitFoldersDict();
        }

        /// <summary>
        /// Public, so the table can be rebuilt later. Only the five shell folders get a real path
        /// here. The ITunes and Original entries are built with null as the path argument and
        /// localized strings as their names.
        /// </summary>
        public static void InitFoldersDict()
        {
            var fd = new List<KnownFolders>();
            fd.Add(KnownFolders.Desktop);
            fd.Add(KnownFolders.Documents);
            fd.Add(KnownFolders.Downloads);
            fd.Add(KnownFolders.Pictures);
            fd.Add(KnownFolders.Videos);

            foreach( var f in fd) {
                // FoldersPaths is indexed by the enum value, so Desktop through Videos must stay
                // in the same order as FoldersGuids.
                var iTunesPath = KnownFoldersInfo.FoldersPaths[(int)f];
                var fInfo = Win32Api.getFolderInfo(iTunesPath);
                // When no shell info comes back, the enum name, e.g. "Pictures", becomes the
                // display name and no icon is set.
                if( fInfo == null) {
                    folders[f] = new FolderInfo(iTunesPath, f.ToString(), iTunesPath, null);
                } else {
                    folders[f] = new FolderInfo(iTunesPath, fInfo.DisplayName, iTunesPath, fInfo.Icon);
                }
            }

            folders[KnownFolders.ITunes] = new FolderInfo(null, Properties.Strings.itunes, Properties.Strings.itunes, null);
            folders[KnownFolders.Original] = new FolderInfo(null, Properties.Strings.original_location, Properties.Strings.original_location, null);
        }

        public FolderPreferences(PreferencesOutputFolders folder, string toolName)
            : base(toolName)
        {
            // _folderType is assigned before MigrateOldPreferences runs, because its switch reads
            // the field.
            _folderType = folder;
            ITunesAllowed = false;
            MigrateOldPreferences();
        }

        void MigrateOldPreferences()
        {
            // Only an empty value is migrated; a value already present is never overwritten.
            if (!string.IsNullOrEmpty(SaveFolder))
                return;

            var oldPrefs = new OldFolderPreferencesSettings();

            switch (_folderType)
            {
                case PreferencesOutputFolders.Screenshots:
                    SaveFolder = oldPrefs.screenshotsFolder;
                    break;

                case PreferencesOutputFolders.CameraShots:
                    SaveFolder = oldPrefs.cameraShotsFolder;
                    break;

                case PreferencesOutputFolders.Recordings:
                    SaveFolder = oldPrefs.recordingsFolder;
                    break;

                case PreferencesOutputFolders.Downloads:
                    SaveFolder = oldPrefs.downloadsFolder;
                    break;

                case PreferencesOutputFolders.ConvertedImages:
                    SaveFolder = oldPrefs.convertedImages;
                    break;

                // Both converter kinds take their value from the old video-converter settings
                // rather than from a folder field.
                case PreferencesOutputFolders.ConvertedVideos:
                case PreferencesOutputFolders.ConvertedAudios:
                    SaveFolder = oldPrefsConvertVideo();
                    break;

                case PreferencesOutputFolders.UnarchivedFiles:
                    SaveFolder = oldPrefs.unarchiveFolder;
                    break;

                // No old setting exists for this kind, so SaveFolder stays empty and reads fall
                // back to getDefaultFolderId, which is Original here.
                case PreferencesOutputFolders.EncryptFiles:
                    break;

                case PreferencesOutputFolders.ArchivedFiles:
                    SaveFolder = oldPrefs.archiveFolder;
                    break;
            }
        }

        string oldPrefsConvertVideo()
        {
            var oldConvertPrefs = new OldConvertVideoSettings();

            KnownFolders fId;

            // An old Location of 1 selects iTunes only if iTunes.exe is still installed. Any other
            // value, or no iTunes, gives Original. Either way the result is returned in the "#n"
            // form.
            if (oldConvertPrefs.Location == 1 && Utils.IsApplicationInstalled(ITunesExeName))
                fId = KnownFolders.ITunes;
            else
                fId = KnownFolders.Original;

            return knownFolderRegFormat(fId);
        }

        /// <summary>
        /// Returns the folders offered for a kind, in display order. The converter kinds list
        /// ITunes second only when iTunes.exe is installed, and any unlisted kind gets null.
        /// </summary>
        static KnownFolders[] getSpecialFolders(PreferencesOutputFolders folder)
        {
            switch (folder)
            {
                case PreferencesOutputFolders.CameraShots: return new[] { KnownFolders.Desktop, KnownFolders.Documents, KnownFolders.Pictures };
                case PreferencesOutputFolders.Screenshots: return new[] { KnownFolders.Desktop, KnownFolders.Documents, KnownFolders.Pictures, KnownFolders.Videos };
                case PreferencesOutputFolders.Recordings: return new[] { KnownFolders.Desktop, KnownFolders.Documents, KnownFolders.Videos };
                case PreferencesOutputFolders.Downloads: return new[] { KnownFolders.Desktop, KnownFolders.Documents, KnownFolders.Downloads };
                case PreferencesOutputFolders.ConvertedImages: return new[] { KnownFolders.Desktop, KnownFolders.Pictures, KnownFolders.Documents, KnownFolders.Downloads };
                case PreferencesOutputFolders.ConvertedVideos:
                case PreferencesOutputFolders.ConvertedAudios:
                    if (Utils.IsApplicationInstalled(ITunesExeName))
                        return new KnownFolders[] { KnownFolders.Original, KnownFolders.ITunes, KnownFolders.Desktop, KnownFolders.Documents, KnownFolders.Videos };
                    else
                        return new KnownFolders[] { KnownFolders.Original, KnownFolders.Desktop, KnownFolders.Documents, KnownFolders.Videos };
                case PreferencesOutputFolders.EncryptFiles:
                case PreferencesOutputFolders.ArchivedFiles:
                case PreferencesOutputFolders.UnarchivedFiles:
                    return new[] { KnownFolders.Original, KnownFolders.Desktop, KnownFolders.Documents, KnownFolders.Downloads };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns a stored value into a folder id. Null or empty gives the tool default. "#0".."#6" give that
        /// known folder. Any other string, including "#9" or "#x", counts as Other, a literal path.
        /// </summary>
        KnownFolders? prepareFolderId(string path_, FolderCheckAction check = FolderCheckAction.CheckSilent)
        {
            // Starts as Other, so a "#" value that fails to parse or is out of range keeps the
            // literal string as its path.
            var fId = KnownFolders.Other;
            string path;

            if (string.IsNullOrEmpty(path_))
            {
                fId = getDefaultFolderId();
            }
            else if (path_.StartsWith("#"))
            {
                var idx = -1;
                if (int.TryParse(path_.Substring(1), out idx) && idx >= 0 && idx < 7)
                    fId = (KnownFolders)idx;
            }

            // For ITunes and Original the table was given a null path, so the existence and rights
            // checks below are skipped for them.
            if (fId == KnownFolders.Other)
                path = path_;
            else
                path = folders[fId].path;

            // None skips every disk check. Create first tries to make the folder; a failure there
            // is only logged and is then handled as a missing folder.
            if (check != FolderCheckAction.None && !string.IsNullOrEmpty(path))
            {
                if (check == FolderCheckAction.Create && !Directory.Exists(path))
                {
                    try { Directory.CreateDirectory(path); }
                    catch (Exception ex) { Logging.PTLog("Can't create folder {0}: {1}", path, ex.Message); }
                }
                // CheckMessage shows an error box and returns null. getFolderPath passes that null
                // on, and getKnownFolderId turns it into Other. The other modes switch the id to
                // the tool default instead.
                if (!Directory.Exists(path))
                {
                    if( check == FolderCheckAction.CheckMessage )
                    {
                        if ( Application.Current.MainWindow == null )
                        {
                            MsgBox.showModal(ToolboxCommon.Properties.Strings.prefsFolderNotFound, ToolboxCommon.Properties.Strings.prefsAccessErrorTitle, MsgBoxButton.OK, MsgBoxImage.Error, "");
                        }
                        else
                        {
                            MsgBox.showModal(ToolboxCommon.Properties.Strings.prefsFolderNotFound, ToolboxCommon.Properties.Strings.prefsAccessErrorTitle, MsgBoxButton.OK, MsgBoxImage.Error, "");
                        }
                        return null;
                    }
                    fId = getDefaultFolderId();
                }
                // Rights are tested on path, the folder resolved from the stored value. With
                // CheckMessage, a folder without Modify rights yields null; otherwise it yields
                // the default id.
                if (!checkAccessRights(path))
                {
                    if (check == FolderCheckAction.CheckMessage)
                    {
                        if (Application.Current.MainWindow == null)
                        {
                            MsgBox.showModal(ToolboxCommon.Properties.Strings.prefsAccessError, ToolboxCommon.Properties.Strings.prefsAccessErrorTitle, MsgBoxButton.OK, MsgBoxImage.Error, "");
                        }
                        else
                        {
                            MsgBox.showModal(ToolboxCommon.Properties.Strings.prefsAccessError, ToolboxCommon.Properties.Strings.prefsAccessErrorTitle, MsgBoxButton.OK, MsgBoxImage.Error, "");
                        }
                        return null;
                    }
                    fId = getDefaultFolderId();
                }
            }
            
            return fId;
        }

        /// <summary>
        /// Desktop for the capture and image kinds, Downloads for the downloader, Original for the
        /// kinds that work on existing files, and Desktop for any kind not listed.
        /// </summary>
        public KnownFolders getDefaultFolderId()
        {
            switch (_folderType)
            {
                case PreferencesOutputFolders.Screenshots:
                case PreferencesOutputFolders.CameraShots:
                case PreferencesOutputFolders.Recordings:
                case PreferencesOutputFolders.ConvertedImages:
                    return KnownFolders.Desktop;
                case PreferencesOutputFolders.Downloads:
                    return KnownFolders.Downloads;

                case PreferencesOutputFolders.EncryptFiles:
                case PreferencesOutputFolders.ConvertedVideos:
                case PreferencesOutputFolders.ConvertedAudios:
                case PreferencesOutputFolders.ArchivedFiles:
                case PreferencesOutputFolders.UnarchivedFiles:
                    return KnownFolders.Original;

                default:
                    return KnownFolders.Desktop;
            }
        }

        /// <summary>
        /// Registered with no metadata, so its default value is null, which MigrateOldPreferences
        /// treats as not yet set.
        /// </summary>
        public static readonly DependencyProperty saveFolderProp = DependencyProperty.Register("SaveFolder", typeof(string), typeof(FolderPreferences));
        public virtual string SaveFolder
        {
            set { SetValue(saveFolderProp, value); }
            get { return (string)GetValue(saveFolderProp); }
        }

        /// <summary>
        /// Turns an id into the stored form; e.g. an id with value 2 gives "#2". Values outside 0
        /// to 6 give null, and storing that null leaves SaveFolder empty.
        /// </summary>
        static public string knownFolderRegFormat(KnownFolders fldr)
        {
            var i = (int)fldr;

            if (i < 0 || i >= folders.Count)
                return null;

            return string.Format("#{0}", i);
        }

        /// <summary>
        /// Returns true only if the current user, directly or through a group, holds every Modify
        /// bit. An explicit Allow is enough, and an inherited Allow counts only if no inherited
        /// Deny covers Modify. An explicit Deny covering Modify returns false at once, even after
        /// an Allow was seen.
        /// </summary>
        public static bool checkAccessRights(string path)
        {
            try
            {
                var acl = Directory.GetAccessControl(path);
                // Reads both explicit and inherited rules, with identities as SIDs so they can be
                // compared with the user and checked in the group test.
                var accessRules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
                var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                var currentWindowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                var hasAccess = false;
                var hasAccessInherited = false;
                var accessIsDenied = false;
                var checkFileSystemRights = FileSystemRights.Modify;

                foreach (FileSystemAccessRule rule in accessRules)
                {
                    if (currentWindowsIdentity.User.Equals(rule.IdentityReference) ||
                        currentWindowsPrincipal.IsInRole((SecurityIdentifier)rule.IdentityReference))
                    {
                        if (rule.AccessControlType == AccessControlType.Deny)
                        {
                            // A Deny rule that lacks any Modify bit is ignored. E.g. an inherited
                            // Deny of Write alone does not set accessIsDenied, because Write is
                            // only part of Modify.
                            if ((rule.FileSystemRights & checkFileSystemRights) != checkFileSystemRights)
                                continue;

                            if (rule.IsInherited)
                            {
                                accessIsDenied = true;
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        if (rule.AccessControlType == AccessControlType.Allow)
                        {
                            if ((rule.FileSystemRights & checkFileSystemRights) != checkFileSystemRights)
                                continue;

                            if (rule.IsInherited)
                            {
                                hasAccessInherited = true;
                            }
                            else
                            {
                                hasAccess = true;
                            }
                        }
                    }
                }

                if (hasAccess)
                    return true;
                else if (hasAccessInherited && !accessIsDenied)
                    return true;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing folder or an ACL read that is refused, counts as
                // no access.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Bounds the id by the table size, as knownFolderRegFormat does, then returns the path
        /// that InitFoldersDict gave that entry.
        /// </summary>
        public static string getKnownFolderPath(KnownFolders fldr)
        {
            var i = (int)fldr;

            if (i < 0 || i >= folders.Count)
                return null;

            return folders[fldr].path;
        }

        public static class KnownFoldersInfo
        {
            /// <summary>
            /// The five shell known-folder ids, in the same order as the first five KnownFolders
            /// values; FoldersPaths and getFolderId depend on that order.
            /// </summary>
            static public readonly Guid[] FoldersGuids = new Guid[] {   new Guid("{B4BFCC3A-DB2C-424C-B029-7FE99A87C641}"), // KnownFolders.Desktop
                                                                        new Guid("{FDD39AD0-238F-46AF-ADB4-6C85480369C7}"), // KnownFolders.Documents
                                                                        new Guid("{374DE290-123F-4565-9164-39C4925E467B}"), // KnownFolders.Downloads
                                                                        new Guid("{33E28130-4E1E-4676-835A-98395C3BC3BB}"), // KnownFolders.Pictures
                                                                        new Guid("{18989B1D-99B5-455B-841C-AB7C74E4DDFC}")  // KnownFolders.Videos
            };
            /// <summary>
            /// Resolved once, when the class is first used. A failed lookup leaves an empty string
            /// in its slot.
            /// </summary>
            static public readonly string[] FoldersPaths = new string[] {   getPath(FoldersGuids[0]), // KnownFolders.Desktop
                                                                            getPath(FoldersGuids[1]), // KnownFolders.Documents
                                                                            getPath(FoldersGuids[2]), // KnownFolders.Downloads
                                                                            getPath(FoldersGuids[3]), // KnownFolders.Pictures
                                                                            getPath(FoldersGuids[4])  // KnownFolders.Videos
            };

            public static string getPath(Guid specFodler)
            {
                IntPtr pszPath;
                // Flags 0 and a null token ask for the current user's path. A non-negative HRESULT
                // means success, and the path is then read as UTF-16 from the returned pointer.
                int hr = Win32Api.SHGetKnownFolderPath(specFodler, 0, IntPtr.Zero, out pszPath);

                if (hr >= 0)
                    return Marshal.PtrToStringUni(pszPath);
                else
                {
                    Logging.PTLog("Unable to retrieve the known folder path for {0}. Error {1}", specFodler, hr);
                    return "";
                }
            }

            /// <summary>
            /// Compares lowercased paths, so "C:\Data\Desktop" and "c:\data\desktop" match. Only
            /// the five shell paths can match; anything else, including the iTunes or original
            /// location, gives Other.
            /// </summary>
            public static KnownFolders getFolderId(string path)
            {
                path = path.ToLower();
                for (var i = 0; i < FoldersPaths.Length; i++)
                {
                    if (FoldersPaths[i].ToLower() == path)
                        return (KnownFolders)i;
                }
                return KnownFolders.Other;
            }
        }

        public KnownFolders[] getSpecialFolders()
        {
            return getSpecialFolders(_folderType);
        }

        /// <summary>
        /// Calls load() first, so the stored value is current. It then returns the literal path for
        /// Other, the table path for a known id, or null when CheckMessage failed.
        /// </summary>
        public string getFolderPath(FolderCheckAction check = FolderCheckAction.CheckSilent)
        {
            load();

            var fdrId = prepareFolderId(SaveFolder, check);

            if (fdrId == null)
                return null;

            if ((KnownFolders)fdrId == KnownFolders.Other)
                return SaveFolder;

            return folders[(KnownFolders)fdrId].path;
        }

        /// <summary>
        /// With the default None no disk check runs, so prepareFolderId cannot return null here. A
        /// null from CheckMessage is reported as Other.
        /// </summary>
        public KnownFolders getKnownFolderId(FolderCheckAction check = FolderCheckAction.None)
        {
            load();

            var fdrId = prepareFolderId(SaveFolder, check);

            if (fdrId == null)
                return KnownFolders.Other;

            return (KnownFolders)fdrId;
        }

        public KnownFolders getKnownFolderForPath(string path)
        {
            return KnownFoldersInfo.getFolderId(path);
        }

        public void setFolderPath(KnownFolders knownFolder)
        {
            // Logs a location event flagged with whether the choice equals this kind's default,
            // then stores the "#n" form.
            CEP.log(CEP.ACTION_LOCATION, new CEPDictionary { { "IsDefault", knownFolder == getDefaultFolderId() } });
            SaveFolder = knownFolderRegFormat(knownFolder);
        }

        public void setFolderPath(string path)
        {
            // A path equal to a shell folder is stored as its id, so it is resolved again through
            // folders on each read. Any other path is stored as given and logged as not the
            // default.
            var folder = getKnownFolderForPath(path);

            if (folder != KnownFolders.Other)
                setFolderPath(folder);
            else
            {
                CEP.log(CEP.ACTION_LOCATION, new CEPDictionary { { "IsDefault", false } });
                SaveFolder = path;
            }
        }
    }
}
