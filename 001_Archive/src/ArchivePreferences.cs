/*
 * Stores the Archive tool's settings as dependency properties on a ToolPreferences object: the
 * password option, the password itself and the list of completed archive results. The password is
 * kept only in encrypted form. It is protected with Windows DPAPI for the current user and decoded
 * on each read through the internal Password property. The completed list is held as bytes and
 * rebuilt into a List on each read, so callers such as MainWindow read it, change it and assign it
 * back.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using ArchiveCommon;
using ToolboxCommon;

namespace Archive
{
    [ToolName("Archive")]
    public class ArchivePreferences : ToolPreferences
    {
        public static FolderPreferences FolderPrefs
        {
            get
            {
                // Each read builds a new FolderPreferences for the archived-files output folder,
                // keyed by the current tool name.
                return new FolderPreferences(PreferencesOutputFolders.ArchivedFiles,
                    ToolboxCommon.Utils.getCurrentToolName());
            }
        }

        /// <summary>
        /// Extra entropy mixed into Protect and Unprotect. Data protected with these bytes can be
        /// unprotected only with the same bytes, so changing the GUID makes stored passwords
        /// unreadable.
        /// </summary>
        private readonly static byte[] pwdEntropy = Guid.Parse("8D351EED-7D9D-4D1D-A3C5-4D82D09EFBA4").ToByteArray();

        public static readonly DependencyProperty UsePasswordProp =
            DependencyProperty.Register("UsePassword", typeof(bool), typeof(ArchivePreferences));
            
        public static readonly DependencyProperty PasswordProp =
            DependencyProperty.Register("PasswordData", typeof(byte[]), typeof(ArchivePreferences));

        public bool UsePassword
        {
            get { return (bool)GetValue(UsePasswordProp); }
            set { SetValue(UsePasswordProp, value); }
        }

        public byte[] PasswordData
        {
            get { return (byte[])GetValue(PasswordProp); }
            set { SetValue(PasswordProp, value); }
        }

        internal string Password
        {
            get
            {
                // A password that was never set reads as an empty string instead of reaching
                // Unprotect.
                if (PasswordData == null)
                    return "";

                // Because of the CurrentUser scope, only the Windows user who stored the value can
                // decrypt it.
                var data = ProtectedData.Unprotect(PasswordData, pwdEntropy, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(data);
            }
            set
            {
                // The text is stored as UTF-16 bytes, the same encoding the getter decodes with.
                var data = Encoding.Unicode.GetBytes(value);
                PasswordData = ProtectedData.Protect(data, pwdEntropy, DataProtectionScope.CurrentUser);
            }
        }

        public static readonly DependencyProperty completedItemsProp =
            DependencyProperty.Register("CompletedItemsList", typeof(byte[]), typeof(ArchivePreferences));

        public List<CompletedItem> CompletedItemsList
        {
            get
            {
                return BinarySerializer<CompletedItem>.Serialize((byte[])GetValue(completedItemsProp));
            }
            set
            {
                SetValue(completedItemsProp, BinarySerializer<CompletedItem>.DeSerialize(value));
            }
        }
    }
}
