/*
 * Stores downloaded resource files in a per-product folder under the user's local application data
 * and records each one's folder, version, type and checksum in a per-user registry key.
 * addResourceFile writes the file first and the registry entry second, and the lookup methods read
 * those registry values back. A stored copy is used only while its registry entry points at a file
 * that still exists; otherwise callers fall back to the application's own directory.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace ToolboxCommon.Updater
{
    public class ResourceManager
    {
        /// <summary>
        /// The numeric value of each member is what gets written to the registry as the resource's
        /// Type.
        /// </summary>
        public enum ResourceType
        {
            BinaryResource = 1,
            SimpleResource = 2,
            ArchiveResoure = 3,
        }

        /// <summary>
        /// Opens the product key and then the resource subkey read-only, and returns null when
        /// either key is missing or the value is absent or not a string.
        /// </summary>
        static string getResourceInformationAsString(String resourceName, String forProduct, String resourceParam)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(getRegKeyPath(forProduct)))
            {
                if (key != null)
                {
                    using (RegistryKey resKey = key.OpenSubKey(resourceName))
                    {
                        if (resKey != null) return resKey.GetValue(resourceParam) as string;
                    }
                }
            }
            return null;
        }

        public static string getMostActualResourcePath(String resourceName, String forProduct, Version appVersion)
        {
            var resPath = getResourceInformationAsString(resourceName, forProduct, "Path");
            var resVersion = Utils.versionFromString(getResourceInformationAsString(resourceName, forProduct, "Version"));

            // The stored folder wins only on an exact Version match, so a stored 1.2 does not
            // match an app version of 1.2.0, because its unset build number compares differently.
            if (!String.IsNullOrEmpty(resPath) && resVersion != null && resVersion == appVersion && File.Exists(Path.Combine(resPath, resourceName)))
                return resPath;
            else
                return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static Version getMostActualResourceVersion(String resourceName, String forProduct, String useAncestor)
        {
            var resPath = getResourceInformationAsString(resourceName, forProduct, "Path");
            var resVersion = Utils.versionFromString(getResourceInformationAsString(resourceName, forProduct, "Version"));

            // Unlike the path lookup, the version is not compared here, so this returns whatever
            // version is recorded for any stored file that still exists.
            if (!String.IsNullOrEmpty(resPath) && File.Exists(Path.Combine(resPath, resourceName))) return resVersion;
            return null;
        }

        public static String getResourceChecksum(String resourceName, String forProduct)
        {
            return getResourceInformationAsString(resourceName, forProduct, "Checksum");
        }

        static string getRegKeyPath(string forProduct)
        {
            // Each product gets its own key under the shared tools path, and each resource gets a
            // subkey below it.
            return Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath, CommonDefines.ResourceFolderName, forProduct);
        }

        public static void addResourceFile(string tmpPath, string name, Version version, ResourceType type, string forProduct, string checksum)
        {
            var resDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
                CommonDefines.AppDataFolderName, 
                CommonDefines.ResourceFolderName,
                forProduct
            );
            string destFile;

            try
            {
                if (!Directory.Exists(resDir)) Directory.CreateDirectory(resDir);
                destFile = Path.Combine(resDir, name);
                // An existing file is swapped in place and its previous copy is kept as .bak,
                // while a first install simply copies the file.
                if (File.Exists(destFile))
                    File.Replace(tmpPath, destFile, destFile + ".bak");
                else
                    File.Copy(tmpPath, destFile);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to store downloaded resource {0} to folder {1}, {2}", name, resDir, e);
                // Returning here leaves the registry untouched, so it never points at a file that
                // failed to be stored.
                return;
            }

            using (RegistryKey globKey = Registry.CurrentUser.CreateSubKey(getRegKeyPath(forProduct)))
            using (RegistryKey key = globKey.CreateSubKey(name))
            {
                key.SetValue("Version", version.ToString());
                // Only the directory is recorded, and the lookups combine it with the resource
                // name again.
                key.SetValue("Path", Path.GetDirectoryName(destFile));
                key.SetValue("Type", (Int32)type);
                key.SetValue("Checksum", checksum);
            }
        }

    }
}
