/*
 * Reads the BIOS version and serial number and the system manufacturer and model through WMI
 * queries, then matches that text against virtualization vendor patterns to tell whether the
 * program runs in a virtual machine. Both query methods catch any exception, log its message and
 * return an empty string. The detection methods therefore see a failed query simply as text with
 * no match.
 */
using System;
using System.Management;
using System.Text.RegularExpressions;

namespace ToolboxCommon
{
    public class ComputerInfo
    {
        public static string GetBiosInfo()
        {
            string strMessage = string.Empty;

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_BIOS");
                ManagementObjectCollection information = searcher.Get();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = information.GetEnumerator();

                // Only the first BIOS instance is used, formatted as "Version - SerialNumber". An
                // exception here, including one from a null property, is caught below and the
                // method returns an empty string.
                if (enumerator.MoveNext())
                    strMessage = enumerator.Current["Version"].ToString() + " - " + enumerator.Current["SerialNumber"].ToString();
            }
            catch (Exception e)
            {
                Logging.PTLogExt("Get BIOS version failed: " + e.Message);
            }

            return strMessage;
        }

        public static bool IsVirtualMachine()
        {
            // The BIOS text is also tested for Xen, and the manufacturer/model text for Microsoft.
            // For example, "Microsoft Corporation - Virtual Machine" matches on both "Microsoft"
            // and "Virtual".
            return Regex.IsMatch(ComputerInfo.GetBiosInfo(), @"Parallels|VMware|Virtual|vbox|Xen", RegexOptions.IgnoreCase) ||
                   Regex.IsMatch(ComputerInfo.GetComputerName(), @"Parallels|VMware|Virtual|vbox|Microsoft", RegexOptions.IgnoreCase); //microsoft virtual pc/server
        }

        public static bool IsParallelsVirtualMachineBios()
        {
            return Regex.IsMatch(ComputerInfo.GetBiosInfo(), @"Parallels", RegexOptions.IgnoreCase);
        }

        public static string GetComputerName()
        {
            string strMessage = string.Empty;

            try
            {
                ManagementClass computerSystem = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection instances = computerSystem.GetInstances();

                foreach (ManagementObject mo in instances)
                {
                    // A null Manufacturer or Model cast to string concatenates as empty, so an
                    // instance with neither value yields exactly " - ".
                    strMessage = (string)mo["Manufacturer"] + " - " + (string)mo["Model"];
                    // The loop stops at the first instance with a manufacturer or model. If none
                    // has one, the last " - " is returned.
                    if (strMessage.CompareTo(" - ")!=0)
                        break;
                }
            }
            catch (Exception e)
            {
                Logging.PTLogExt("Get computer name failed: " + e.Message);
            }

            return strMessage;
        }
    }
}
