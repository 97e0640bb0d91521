/*
 * Builds a list of active monitors with their position and size, and finds which monitor appears
 * in, or drops out of, a new list compared with an old one. RetrieveActiveDisplayMonitors walks
 * adapters and their monitors through EnumDisplayDevices, first storing each monitor's device id
 * in edid. RetrieveAndFillMonitorSerialIds then scans the DISPLAY device tree in the registry.
 * Where HardwareID and Driver combine into that same id, it replaces edid with the base64 of the
 * raw EDID bytes. The added and removed checks match monitors only by edid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows;

namespace ToolboxCommon
{
    public class MonitorInfo
    {
        public string deviceName;
        public string edid;
        public int xPos;
        public int yPos;
        public int width;
        public int height;
    }

    public static class MonitorHelper
    {
        public static List<MonitorInfo> InitializeMonitorList()
        {
            return RetrieveAndFillMonitorSerialIds();
        }

        /// <summary>
        /// Returns the first new monitor whose edid is absent from the old list; when the old list
        /// is null, every new monitor counts as absent. If the only new monitor shares its edid
        /// with an old one, the result is null.
        /// </summary>
        public static MonitorInfo getMonitorAdded(List<MonitorInfo> newMonitorList, List<MonitorInfo> oldMonitorList)
        {
            if (newMonitorList == null)
                return null;
            foreach (var monitorN in newMonitorList)
                if ( oldMonitorList == null || !oldMonitorList.Any(x => { return x.edid == monitorN.edid; }) )
                    return monitorN;
            return null;
        }

        public static MonitorInfo getMonitorRemoved(List<MonitorInfo> newMonitorList, List<MonitorInfo> oldMonitorList)
        {
            if (newMonitorList == null)
                return null;
            // With no old list, the first new monitor is returned, or null if the new list is
            // empty.
            if (oldMonitorList == null)
                return newMonitorList.FirstOrDefault();

            // Returns the first old monitor whose edid no longer appears in the new list.
            foreach (var monitorO in oldMonitorList)
                if (!newMonitorList.Any(x => { return x.edid == monitorO.edid; }))
                    return monitorO;
            return null;
        }

        public static List<MonitorInfo> RetrieveActiveDisplayMonitors()
        {
            var retVal = new List<MonitorInfo>();

            Win32Api.DISPLAY_DEVICE d = Win32Api.DISPLAY_DEVICE.create();
            // The index counts up until EnumDisplayDevices fails; mirroring drivers are skipped.
            for (uint iDevNum = 0; Win32Api.EnumDisplayDevices(null, iDevNum, ref d, 0); ++iDevNum)
            {
                if ((d.StateFlags & Win32Api.DisplayDeviceStates.DISPLAY_DEVICE_MIRRORING_DRIVER) == 0)
                {
                    Win32Api.DISPLAY_DEVICE m = Win32Api.DISPLAY_DEVICE.create();
                    // Passing the adapter name enumerates the monitors attached to that adapter;
                    // only the active ones are kept.
                    for (uint iMoniNum = 0; Win32Api.EnumDisplayDevices(d.DeviceName, iMoniNum, ref m, 0); ++iMoniNum)
                    {
                        if ((m.StateFlags & Win32Api.DisplayDeviceStates.DISPLAY_DEVICE_ACTIVE) != 0)
                        {
                            Win32Api.DEVMODE vDevMode = Win32Api.DEVMODE.create();
                            // Position and size come from the adapter's current mode, so every
                            // monitor on one adapter gets the same values.
                            Win32Api.EnumDisplaySettings(d.DeviceName, Win32Api.ENUM_CURRENT_SETTINGS, ref vDevMode);
                            MonitorInfo info = new MonitorInfo() { deviceName = d.DeviceName, edid = m.DeviceID, xPos = vDevMode.dmPositionX, yPos = vDevMode.dmPositionY, width = vDevMode.dmPelsWidth, height = vDevMode.dmPelsHeight };
                            retVal.Add(info);
                        }
                    }
                }
            }

            return retVal;
        }

        public static List<MonitorInfo> RetrieveAndFillMonitorSerialIds()
        {
            var monitors = RetrieveActiveDisplayMonitors();
            if (monitors == null)
                return new List<MonitorInfo>();

            // If the DISPLAY key cannot be opened, the monitors keep their device ids as edid.
            using (var monitorsDevicesRoot = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\DISPLAY"))
            {
                if (null == monitorsDevicesRoot) return monitors;
                foreach (var monitorDevice in monitorsDevicesRoot.GetSubKeyNames())
                {
                    var monitorDeviceKey = monitorsDevicesRoot.OpenSubKey(monitorDevice);
                    if (null == monitorDeviceKey) continue;
                    foreach (var monitorDeviceUid in monitorDeviceKey.GetSubKeyNames())
                    {
                        if (null == monitorDeviceUid) continue;
                        var roots = monitorDeviceKey.OpenSubKey(monitorDeviceUid);
                        if (null == roots) continue;
                        object driverFromReg = roots.GetValue("Driver");
                        string driverValue = string.Empty;
                        if (driverFromReg is string)
                        {
                            driverValue = driverFromReg as string;
                        }

                        object valueFromReg = roots.GetValue("HardwareID");
                        string stringValue = string.Empty;
                        if (valueFromReg is string[])
                        {
                            string[] multiString = valueFromReg as string[];
                            if (multiString != null && multiString.Length > 0)
                                stringValue = multiString[0];
                        }
                        string deviceId = string.Empty;
                        if (driverValue != null)
                        {
                            // E.g. a first HardwareID entry H and a Driver D give "H\D". That
                            // string must equal a DeviceID from EnumDisplayDevices for the EDID
                            // lookup to run.
                            deviceId = stringValue + "\\" + driverValue;
                        }
                        MonitorInfo item = null;
                        if (!string.IsNullOrEmpty(deviceId))
                            item = monitors.Where(x => { return x.edid == deviceId; }).FirstOrDefault();

                        if (item != null)
                        {
                            var displayParameters = roots.OpenSubKey("Device Parameters");
                            if (displayParameters != null)
                            {
                                var edid = displayParameters.GetValue("EDID");
                                if (edid != null)
                                {
                                    if (edid is byte[])
                                    {
                                        var bytes = (byte[])edid;
                                        if (bytes != null && bytes.Length > 0)
                                        {
                                            // Only a non-empty binary EDID value replaces the id.
                                            // Once it is replaced, later registry entries with the
                                            // same id no longer match this monitor.
                                            item.edid = Convert.ToBase64String(bytes);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return monitors;
        }
    }
}
