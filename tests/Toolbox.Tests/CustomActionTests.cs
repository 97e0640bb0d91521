/*
 * Checks two installer custom-action helpers: temporary file naming and the registry write made
 * when sending logs is turned off. The registry test calls the private performSendCepLogs through
 * reflection on a key under the current user, and deletes that key before and after each case.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using CustomAction;
using Microsoft.Win32;
using ToolboxCommon;
using Xunit;

namespace Toolbox.Tests
{
    public class CustomActionTests
    {
        [Fact]
        public void GetTempFileName_GivesUnusedEightHexName()
        {
            string dir = Path.GetTempPath();
            string name = CustomActions.GetTempFileName(dir);
            // A separator is appended so the folder part compares equal to the temp path, which
            // ends with one.
            Assert.Equal(Path.GetFullPath(dir), Path.GetFullPath(Path.GetDirectoryName(name) + Path.DirectorySeparatorChar));
            // The name must be exactly eight lowercase hex digits followed by ".tmp".
            Assert.Matches(new Regex(@"^[0-9a-f]{8}\.tmp$"), Path.GetFileName(name));
            Assert.False(File.Exists(name));
        }

        // The opt-out asks for the last report when logs were on before it: the old value is read before it is overwritten.
        // It is written where CEPPreferences (ToolPreferences of "PrlToolboxAgent") reads it.
        [Theory]
        [InlineData(1, 1)]
        [InlineData(0, null)]
        public void SendCepLogsOff_SetsSendLastCEPOnlyWhenLogsWereOn(int before, object expectedLastCep)
        {
            string path = CommonDefines.ToolsRegPath + @"\" + CommonDefines.ToolsRegSubPath + @"\PrlToolboxAgent";
            // With false, a missing key does not throw, so each case starts from no key at all.
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
            Registry.SetValue(@"HKEY_CURRENT_USER\" + path, "SendCEPLogs", before, RegistryValueKind.DWord);
            typeof(CustomActions).GetMethod("performSendCepLogs", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { false });
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                Assert.Equal(0, key.GetValue("SendCEPLogs"));
                // When logs were off before, SendLastCEP is never written, and GetValue returns
                // null for it.
                Assert.Equal(expectedLastCep, key.GetValue("SendLastCEP"));
            }
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
        }
    }
}
