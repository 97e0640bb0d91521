/*
 * Builds a tray menu that lets the user switch each active display's resolution and rotation,
 * applies the choice, and offers a revert. getResolutionsInfo queries the display-config APIs for
 * each monitor's preferred mode. It then enumerates and filters that monitor's modes and stores
 * the result in the shared _monitors list. getMenuItemsList encodes monitor and entry positions
 * into menu IDs, and processMenuClick decodes them against that same list, so the list must not be
 * rebuilt between building the menu and handling a click. Successful changes update a per-monitor
 * recent list kept in App.Prefs, and the notification's revert button passes the earlier mode,
 * serialized, back to revert.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;

using ToolboxCommon;
using SwitchResolution.Properties;
using ToolboxCommon.Notifications;
using static ToolboxCommon.Win32Api;

namespace SwitchResolution
{
	static class SwitchResLogic
	{
		/// <summary>
		/// Modes narrower or shorter than these are left out of the menu; width and height are
		/// checked independently.
		/// </summary>
		private const int MIN_WIDTH = 640;
		private const int MIN_HEIGHT = 480;
		/// <summary>
		/// Target refresh rate used when picking one frequency per size for a monitor that has no
		/// recommended mode.
		/// </summary>
		private const int OPTIMAL_REFRESH_RATE = 60;

		/// <summary>
		/// Command ID that quits; no resolution item can have it, because those IDs all start at
		/// FIRST_ITEM_ID.
		/// </summary>
		internal const int QUIT_ID = 0;
		/// <summary>
		/// Each monitor j owns a block of RESOLUTION_LIST_SIZE IDs starting at FIRST_ITEM_ID + j *
		/// RESOLUTION_LIST_SIZE; e.g. monitor 1, full-list entry 2 gets 4096 + 4096 + 1024 + 2 =
		/// 9218.
		/// </summary>
		internal const int FIRST_ITEM_ID = 0x1000;

		/// <summary>
		/// ID given to the disabled monitor-title item; it is negative so it falls outside every
		/// monitor block.
		/// </summary>
		private const int UNUSED_ID = -0x64; // -100

		private const int RESOLUTION_LIST_SIZE = 0x1000; // 4096

		/// <summary>
		/// First quarter of a block: recent-resolution entries, plus the clear item placed right
		/// after them.
		/// </summary>
		private const int RESOLUTION_PREVIOUS_START = 0x0;
		private const int RESOLUTION_PREVIOUS_FINISH = RESOLUTION_LIST_SIZE / 4 - 1;

		/// <summary>
		/// Second quarter: the full resolution list, indexed from RESOLUTION_LIST_START.
		/// </summary>
		private const int RESOLUTION_LIST_START = RESOLUTION_LIST_SIZE / 4;
		private const int RESOLUTION_LIST_FINISH = RESOLUTION_LIST_SIZE / 2 - 1;

		/// <summary>
		/// Second half: rotation items, offset by the orientation value 0 to 3.
		/// </summary>
		private const int RESOLUTION_ROT_START = RESOLUTION_LIST_SIZE / 2;
		private const int RESOLUTION_ROT_FINISH = RESOLUTION_LIST_SIZE - 1;

		private const int MAX_LAST_RESOLUTION_COUNT = 5;

		/// <summary>
		/// Flag 0 applies the mode at once; CDS_TEST only asks whether the driver would accept the
		/// mode, without changing anything.
		/// </summary>
		private const uint CDS_DYNAMIC = 0x00;
		private const uint CDS_TEST = 0x02;


		/// <summary>
		/// Selects which dmDisplayFixedOutput values getResolutionsInfo keeps; All is the union of
		/// the three bits.
		/// </summary>
		[Flags]
		internal enum OutputTypes
		{
			Normal = 0x01,
			Stretch = 0x02,
			Center = 0x04,
			All = 0x07
		}

		/// <summary>
		/// Filled by getResolutionsInfo with the primary display first; menu IDs index into it by
		/// position.
		/// </summary>
		static List<MonitorInfo> _monitors = null;

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int GetDisplayConfigBufferSizes(uint flags, out int pNumPathArrayElements, out int pNumModeInfoArrayElements);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int QueryDisplayConfig(uint flags, ref int numPathArrayElements, IntPtr pathArray, ref int numModeInfoArrayElements, IntPtr modeInfoArray, IntPtr topology);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME nameDevInfo);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_PREFERRED_MODE nameDevInfo);

		/// <summary>
		/// Restricts the display-config query to paths currently in use.
		/// </summary>
		readonly static uint QDC_ONLY_ACTIVE_PATHS = 2;

		readonly static int ERROR_SUCCESS = 0;
		readonly static int ERROR_INSUFFICIENT_BUFFER = 122;

		[StructLayout(LayoutKind.Sequential)]
		internal struct LUID
		{
			internal uint LowPart;
			internal int HighPart;
		}

		/// <summary>
		/// The sequential layouts below mirror native display-config structures field for field, so
		/// their order and types must stay as they are or marshalling reads the wrong bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct DISPLAYCONFIG_PATH_SOURCE_INFO
		{
			internal LUID adapterId;
			internal uint id;
			internal uint modeInfoIdx;
			internal uint statusFlags;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct DISPLAYCONFIG_RATIONAL
		{
			internal uint Numerator;
			internal uint Denominator;
		}
		[StructLayout(LayoutKind.Sequential)]
		internal struct DISPLAYCONFIG_PATH_TARGET_INFO
		{
			internal LUID adapterId;
			internal uint id;
			internal uint modeInfoIdx;
			internal int outputTechnology;
			internal int rotation;
			internal int scaling;
			internal int refreshRateNumerator;
			internal int refreshRateDenominator;
			internal int scanLineOrdering;
			internal int targetAvailable;
			internal uint statusFlags;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct DISPLAYCONFIG_PATH_INFO
		{
			internal DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
			internal DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
			internal uint flags;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct DISPLAYCONFIG_2DREGION
		{
			internal uint cx;
			internal uint cy;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
		{
			internal ulong pixelRate;
			// DISPLAYCONFIG_RATIONAL
			internal uint hSyncFreqNumerator;
			internal uint hSyncFreqDenominator;
			// DISPLAYCONFIG_RATIONAL
			internal uint vSyncFreqNumerator;
			internal uint vSyncFreqDenominator;

			internal DISPLAYCONFIG_2DREGION activeSize;
			internal DISPLAYCONFIG_2DREGION totalSize;

			internal uint videoStandard;
			internal uint scanLineOrdering;
		}

		// DISPLAYCONFIG_MODE_INFO
		[StructLayout(LayoutKind.Sequential)]
		internal struct DISPLAYCONFIG_MODE_INFO
		{
			/// <summary>
			/// Only the target video signal member is declared; this struct is used just to size
			/// the mode buffer passed to QueryDisplayConfig.
			/// </summary>
			internal int infoType;  // DISPLAYCONFIG_MODE_INFO_TYPE
			internal uint id;
			internal LUID adapterId;
			internal DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetVideoSignalInfo;
		}

		/// <summary>
		/// One enumerated mode plus flags set while building a monitor's list: isCurrent marks the
		/// mode in use, isRecommended the monitor's preferred size and rate.
		/// </summary>
		internal class ResolutionInfo
		{
			internal DEVMODE Mode;
			internal bool isCurrent;
			internal bool isRecommended;
			public override string ToString()
			{
				// Strings.modeStr receives width, height and frequency in that order.
				string str = String.Format(Strings.modeStr, Mode.dmPelsWidth, Mode.dmPelsHeight, Mode.dmDisplayFrequency);
				if (isRecommended)
				{
					str += Strings.recommendedStr;
				}
				return str;
			}

			/// <summary>
			/// Six comma-separated fields, e.g. 32,1920,1080,0,60,0. revert compares this string
			/// exactly, so the field order must match the one stored in the notification.
			/// </summary>
			public string toRegString()
			{
				return String.Format("{0},{1},{2},{3},{4},{5}", Mode.dmBitsPerPel, Mode.dmPelsWidth, Mode.dmPelsHeight, Mode.dmDisplayFlags, Mode.dmDisplayFrequency, (int)Mode.dmDisplayFixedOutput);
			}
		}

		/// <summary>
		/// Explicit offsets put adapterId at 8 and id at 16, the layout the native header uses.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct DISPLAYCONFIG_DEVICE_INFO_HEADER
		{
			[MarshalAs(UnmanagedType.U4), FieldOffset(0)]
			internal int type;

			[MarshalAs(UnmanagedType.U4), FieldOffset(4)]
			internal int size;

			[FieldOffset(8)]
			internal LUID adapterId;

			[MarshalAs(UnmanagedType.U4), FieldOffset(16)]
			internal uint id;

			/// <summary>
			/// Request types written into header.type to choose which device info the call returns.
			/// </summary>
			internal static readonly int DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2;
			internal static readonly int DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE = 3;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct DISPLAYCONFIG_TARGET_DEVICE_NAME
		{
			internal DISPLAYCONFIG_DEVICE_INFO_HEADER header;
			internal uint flags;
			internal uint outputTechnology;
			internal ushort edidManufactureId;
			internal ushort edidProductCodeId;
			internal uint connectorInstance;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			internal string monitorFriendlyDeviceName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			internal string monitorDevicePath;

			/// <summary>
			/// Fills only the header. size must be this struct's marshalled size so the native call
			/// knows the buffer it receives; the name strings are filled by
			/// DisplayConfigGetDeviceInfo.
			/// </summary>
			internal static DISPLAYCONFIG_TARGET_DEVICE_NAME create(LUID adapterId, uint id)
			{
				return new DISPLAYCONFIG_TARGET_DEVICE_NAME()
				{
					header = new DISPLAYCONFIG_DEVICE_INFO_HEADER()
					{
						type = DISPLAYCONFIG_DEVICE_INFO_HEADER.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME,
						size = Marshal.SizeOf(typeof(DISPLAYCONFIG_TARGET_DEVICE_NAME)),
						adapterId = adapterId,
						id = id
					}
				};
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct DISPLAYCONFIG_TARGET_PREFERRED_MODE
		{
			internal DISPLAYCONFIG_DEVICE_INFO_HEADER header;
			internal uint width;
			internal uint height;
			internal DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetMode;

			/// <summary>
			/// Same header setup as the name request, but it asks for the target's preferred mode
			/// instead.
			/// </summary>
			internal static DISPLAYCONFIG_TARGET_PREFERRED_MODE create(LUID adapterId, uint id)
			{
				DISPLAYCONFIG_TARGET_PREFERRED_MODE ret = new DISPLAYCONFIG_TARGET_PREFERRED_MODE()
				{
					header = new DISPLAYCONFIG_DEVICE_INFO_HEADER()
					{
						type = DISPLAYCONFIG_DEVICE_INFO_HEADER.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE,
						size = Marshal.SizeOf(typeof(DISPLAYCONFIG_TARGET_PREFERRED_MODE)),
						adapterId = adapterId,
						id = id
					}
				};
				int videoSize = Marshal.SizeOf(typeof(DISPLAYCONFIG_VIDEO_SIGNAL_INFO));
				return ret;
			}
		}

		/// <summary>
		/// Per-path data from the display-config APIs, matched to a display device by
		/// DeviceFullName; a default instance with all-zero recommended values stands for no match.
		/// </summary>
		internal class DeviceInfo
		{
			internal string DeviceFullName;
			internal uint recommendedWidth;
			internal uint recommendedHeight;
			internal uint recommendedFreq;
		}

		/// <summary>
		/// Rebuilds _monitors from scratch. It first collects a device string and the preferred
		/// mode for each active path. Then it walks the display devices, keeps modes at least
		/// minWidth×minHeight whose fixed-output type is in outTypes, reduces them to one entry per
		/// size, marks the current and recommended ones, and loads recent resolutions. A failure on
		/// one path is logged and skipped rather than stopping the rest.
		/// </summary>
		internal static void getResolutionsInfo(OutputTypes outTypes = OutputTypes.All, int minWidth = MIN_WIDTH, int minHeight = MIN_HEIGHT)
		{
			List<DeviceInfo> devs = new List<DeviceInfo>();

			int pathsNeeded = 0;
			IntPtr pDisplayPaths = IntPtr.Zero;
			// Repeats while QueryDisplayConfig reports ERROR_INSUFFICIENT_BUFFER, which happens
			// when the configuration grows between the size query and the fetch; each try
			// allocates fresh buffers.
			for (int result = ERROR_INSUFFICIENT_BUFFER; result == ERROR_INSUFFICIENT_BUFFER;)
			{
				int modesNeeded = 0;
				GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS, out pathsNeeded, out modesNeeded);
				pDisplayPaths = Marshal.AllocHGlobal(pathsNeeded * Marshal.SizeOf(typeof(DISPLAYCONFIG_PATH_INFO)));
				IntPtr pDisplayModes = Marshal.AllocHGlobal(modesNeeded * Marshal.SizeOf(typeof(DISPLAYCONFIG_MODE_INFO)));
				result = QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref pathsNeeded, pDisplayPaths, ref modesNeeded, pDisplayModes, IntPtr.Zero);
				// The mode array is released at once because only the path array is read
				// afterwards.
				Marshal.FreeHGlobal(pDisplayModes);

				if (result == ERROR_SUCCESS)
					break;
				// Any other failure leaves pDisplayPaths zero, so no device info is gathered and
				// every monitor later falls back to having no recommended mode.
				Marshal.FreeHGlobal(pDisplayPaths);
				pDisplayPaths = IntPtr.Zero;
			}
			if (pDisplayPaths != IntPtr.Zero)
			{
				for (int i = 0; i < pathsNeeded; i++)
				{
					// Paths are read one struct at a time by offsetting the buffer by i times the
					// struct size.
					DISPLAYCONFIG_PATH_INFO path = (DISPLAYCONFIG_PATH_INFO)Marshal.PtrToStructure(pDisplayPaths + i * Marshal.SizeOf(typeof(DISPLAYCONFIG_PATH_INFO)), typeof(DISPLAYCONFIG_PATH_INFO));

					DISPLAYCONFIG_TARGET_DEVICE_NAME nameDevInfo = DISPLAYCONFIG_TARGET_DEVICE_NAME.create(path.targetInfo.adapterId, path.targetInfo.id);
					var result = DisplayConfigGetDeviceInfo(ref nameDevInfo);
					if (result != ERROR_SUCCESS)
					{
						Logging.PTLog("Get device info failed, code {0}", result);
						continue;
					}

					if (String.IsNullOrEmpty(nameDevInfo.monitorDevicePath))
					{
						Logging.PTLog("Monitor device path is empty, name {0}", nameDevInfo.monitorFriendlyDeviceName);
						continue;
					}

					string displayFullRegPath = "SYSTEM\\CurrentControlSet\\Enum";
					// Takes the part from \DISPLAY up to the last '#' and turns each '#' into '\'.
					// For example, ...\DISPLAY#AAA0001#inst#{guid} gives \DISPLAY\AAA0001\inst
					// under the Enum key.
					int start = nameDevInfo.monitorDevicePath.IndexOf("\\DISPLAY");
					int end = nameDevInfo.monitorDevicePath.LastIndexOf('#');
					if (start == -1 || end == -1 || end < start)
					{
						Logging.PTLog("Monitor device path is incorrect, {0}", nameDevInfo.monitorDevicePath);
						continue;
					}
					displayFullRegPath += nameDevInfo.monitorDevicePath.Substring(start, end - start).Replace('#', '\\');
					RegistryKey displayFullRegKey = Registry.LocalMachine.OpenSubKey(displayFullRegPath);
					string fullDeviceString = "";
					// The HardwareID values are concatenated and the Driver value is appended
					// after a backslash; this combined string is what gets matched against a
					// monitor's DeviceID below.
					foreach(string str in displayFullRegKey.GetValue("HardwareID") as string[])
					{
						fullDeviceString += str;
					}
					fullDeviceString += "\\" + displayFullRegKey.GetValue("Driver")?.ToString();

					DISPLAYCONFIG_TARGET_PREFERRED_MODE prefDevInfo = DISPLAYCONFIG_TARGET_PREFERRED_MODE.create(path.targetInfo.adapterId, path.targetInfo.id);
					result = DisplayConfigGetDeviceInfo(ref prefDevInfo);
					if (result != ERROR_SUCCESS)
					{
						Logging.PTLog("Preffered mode is not defined, code {0}", result);
						continue;
					}

					// The refresh rate is the integer quotient of the rational, so 60000/1000
					// gives 60 and 59940/1000 gives 59.
					DeviceInfo cdi = new DeviceInfo()
					{
						DeviceFullName = fullDeviceString,
						recommendedWidth = prefDevInfo.width,
						recommendedHeight = prefDevInfo.height,
						recommendedFreq = prefDevInfo.targetMode.vSyncFreqNumerator / prefDevInfo.targetMode.vSyncFreqDenominator
					};
					devs.Add(cdi);
				}

				Marshal.FreeHGlobal(pDisplayPaths);
			}

			// Replaced on every call, so menu IDs from an earlier build refer to positions in the
			// old list.
			_monitors = new List<MonitorInfo>();

			DISPLAY_DEVICE disDev = DISPLAY_DEVICE.create();
			for (uint iDevNum = 0; EnumDisplayDevices(null, iDevNum, ref disDev, 0); iDevNum++)
			{
				// Devices that are neither active nor multi-driver are skipped. The display number
				// still uses the raw enumeration index, so the numbers can have gaps.
				if ((disDev.StateFlags & DisplayDeviceStates.DISPLAY_DEVICE_ACTIVE) == 0 && (disDev.StateFlags & DisplayDeviceStates.DISPLAY_DEVICE_MULTI_DRIVER) == 0)
					continue;

				MonitorInfo mi = new MonitorInfo
				{
					Device = disDev,
					DisplayName = String.Format(Strings.displayStr, iDevNum + 1)
				};
				DeviceInfo cdi = null;
				string key = disDev.DeviceName;

				#region GetDeviceInfo
				DISPLAY_DEVICE monInfo = DISPLAY_DEVICE.create();
				// The adapter's first child is its monitor. Its DeviceID is looked up among the
				// collected paths; without a match, the empty DeviceInfo keeps recommendedFreq at
				// zero.
				if (EnumDisplayDevices(key, 0, ref monInfo, 0))
				{
					cdi = devs.FirstOrDefault(x => x.DeviceFullName == monInfo.DeviceID);
				}
				if (cdi == null)
					cdi = new DeviceInfo();
				#endregion GetDeviceInfo

				DEVMODE currentMode = DEVMODE.create();
				// ENUM_CURRENT_SETTINGS fetches the mode in use, which compareDevModes then uses
				// to flag the matching enumerated mode.
				EnumDisplaySettings(key, ENUM_CURRENT_SETTINGS, ref currentMode);
				Logging.PTLogExt("Determine current mode: {0}x{1}, {2} bpp, {3} Hz",
									currentMode.dmPelsWidth, currentMode.dmPelsHeight,
									currentMode.dmBitsPerPel, currentMode.dmDisplayFrequency);

				DEVMODE mode = DEVMODE.create();
				List<ResolutionInfo> allMods = new List<ResolutionInfo>();
				// EnumDisplaySettings returns false past the last mode index, which ends the loop.
				for (int iModNum = 0; EnumDisplaySettings(key, iModNum, ref mode); iModNum++)
				{
					if (mode.dmPelsWidth < minWidth || mode.dmPelsHeight < minHeight)
						continue;
					if (!(((outTypes & OutputTypes.Normal) != 0 && mode.dmDisplayFixedOutput == (int)DeviceOutputType.Normal) ||
						((outTypes & OutputTypes.Stretch) != 0 && mode.dmDisplayFixedOutput == (int)DeviceOutputType.Stretch) ||
						((outTypes & OutputTypes.Center) != 0 && mode.dmDisplayFixedOutput == (int)DeviceOutputType.Center)))
					{
						continue;
					}

					ResolutionInfo resI = new ResolutionInfo
					{
						Mode = mode,
						isCurrent = compareDevModes(currentMode, mode)
					};
					// A recommendedFreq of zero means there is no preferred-mode data, so nothing
					// is marked; a match needs size and rate both equal.
					if (cdi.recommendedFreq != 0 &&
						resI.Mode.dmPelsWidth == cdi.recommendedWidth &&
						resI.Mode.dmPelsHeight == cdi.recommendedHeight &&
						resI.Mode.dmDisplayFrequency == cdi.recommendedFreq)
					{
						mi.RecommendedResolution = resI;
						resI.isRecommended = true;
					}
					allMods.Add(resI);
				}
				ResolutionInfo curRes = allMods.FirstOrDefault(x => x.isCurrent);
				// The current mode is added even when filtering dropped it, so the list always
				// holds a current entry.
				if (curRes == null)
				{
					allMods.Add(new ResolutionInfo { Mode = currentMode, isCurrent = true });
				}

				if (allMods.Count == 0)
					continue;

				// Sorting by width, height and depth puts each size's modes next to each other,
				// deepest colour first; both grouping loops below depend on this order.
				allMods = new List<ResolutionInfo>(allMods.OrderByDescending(x => x.Mode.dmPelsWidth).ThenByDescending(x => x.Mode.dmPelsHeight).ThenByDescending(x => x.Mode.dmBitsPerPel));
				List<ResolutionInfo> filtered = new List<ResolutionInfo>();
				curRes = allMods.FirstOrDefault(x => x.isCurrent);
				ResolutionInfo recRes = allMods.FirstOrDefault(x => x.isRecommended);
				// The current and recommended entries are taken out here and added back after
				// filtering, so the frequency choice cannot drop them.
				allMods.Remove(curRes);
				allMods.Remove(recRes);
				// For each run of equal width and height, the first entry (highest depth) and the
				// later entries with that same depth go to filtered, and lower-depth variants are
				// dropped. A current entry in the run replaces the head.
				for (int i = 0; i < allMods.Count;)
				{
					var res = allMods[i];
					int iC = i;
					i++;
					for (; i < allMods.Count; i++)
					{
						var cres = allMods[i];
						if (cres.Mode.dmPelsWidth != res.Mode.dmPelsWidth || cres.Mode.dmPelsHeight != res.Mode.dmPelsHeight)
						{
							break;
						}
						if (cres.isCurrent)
						{
							allMods[iC] = res = cres;
						}
						else
						{
							if (res.Mode.dmBitsPerPel == cres.Mode.dmBitsPerPel)
							{
								filtered.Add(cres);
							}
						}
					}
					filtered.Add(res);
				}

				List<ResolutionInfo> filtered2 = new List<ResolutionInfo>();
				// oRate is the recommended mode's rate when one exists, and 60 otherwise.
				int oRate = (mi.RecommendedResolution != null && mi.RecommendedResolution.isRecommended) ? (int)mi.RecommendedResolution.Mode.dmDisplayFrequency : OPTIMAL_REFRESH_RATE;
				// Keeps one entry per size run of filtered: the one whose rate is closest to
				// oRate, with a current entry always winning. Rates 50, 75 and 60 with oRate 60
				// keep 60. Setting iC to -1 on a size change stops the end-of-list branch from
				// adding the run a second time.
				for (int i = 0; i < filtered.Count;)
				{
					var cres = filtered[i];
					int oh = Math.Abs(cres.Mode.dmDisplayFrequency - oRate);
					int iC = i + 1;
					for (; iC < filtered.Count; iC++)
					{
						var cres2 = filtered[iC];
						if (cres2.Mode.dmPelsWidth != cres.Mode.dmPelsWidth || cres2.Mode.dmPelsHeight != cres.Mode.dmPelsHeight)
						{
							i = iC;
							iC = -1;
							filtered2.Add(cres);
							break;
						}
						int oh1 = Math.Abs(cres2.Mode.dmDisplayFrequency - oRate);
						if (oh1 < oh || cres2.isCurrent)
						{
							oh = oh1;
							cres = cres2;
						}
					}
					if (iC >= filtered.Count)
					{
						filtered2.Add(cres);
						break;
					}
				}
				// Every entry with the current size is removed before the current one is added, so
				// that size appears once.
				removeDuplicates(filtered2, curRes);
				filtered2.Add(curRes);
				// When the recommended mode has the same size as the current one, it replaces that
				// entry and takes over the current flag, so the menu shows it checked.
				if (!curRes.isRecommended && recRes != null)
				{
					if (curRes.Mode.dmPelsWidth == recRes.Mode.dmPelsWidth && curRes.Mode.dmPelsHeight == recRes.Mode.dmPelsHeight)
					{
						recRes.isCurrent = true;
					}
					removeDuplicates(filtered2, recRes);
					filtered2.Add(recRes);
				}

				// Final order is largest width first, then largest height.
				mi.Resolutions = new List<ResolutionInfo>(filtered2.OrderByDescending(x => x.Mode.dmPelsWidth).ThenByDescending(x => x.Mode.dmPelsHeight));

				mi.LastResolutions = new List<ResolutionInfo>();
				// Must follow the assignment of Resolutions, because stored recent entries are
				// matched against that list.
				mi.readLastResolutions();
				mi.rotationSupported = isRotationSupported(key, currentMode);

				// The primary display goes to index 0, so it is listed first and gets the first ID
				// block.
				if (mi.isPrimary)
				{
					_monitors.Insert(0, mi);
				}
				else
				{
					_monitors.Add(mi);
				}
			}
		}

		/// <summary>
		/// A struct, so assigning it copies the fields. The lists are references shared by every
		/// copy, so changes to LastResolutions made through a copy reach the entry held in
		/// _monitors.
		/// </summary>
		internal struct MonitorInfo
		{
			internal DISPLAY_DEVICE Device;
			string n;
			internal string DisplayName { get => n; set => n = value; }
			internal List<ResolutionInfo> Resolutions;
			internal List<ResolutionInfo> LastResolutions;
			internal ResolutionInfo RecommendedResolution;
			internal bool isPrimary { get => (Device.StateFlags & DisplayDeviceStates.DISPLAY_DEVICE_PRIMARY_DEVICE) != 0; }
			internal bool rotationSupported;

			/// <summary>
			/// Text from the last \{ onward; e.g. ...\Class\{guid}\0001 gives {guid}\0001. Without
			/// that sequence, LastIndexOf returns -1 and the whole key is used. This id keys both
			/// recent resolutions and revert data.
			/// </summary>
			internal string devId { get => Device.DeviceKey.Substring(Device.DeviceKey.LastIndexOf("\\{") + 1); }

			public override string ToString()
			{
				return DisplayName;
			}

			/// <summary>
			/// Drops this device's stored entries from preferences and writes the list back through
			/// the property. The in-memory LastResolutions is left as it is until the next
			/// getResolutionsInfo.
			/// </summary>
			public bool clearLastResolutions()
			{
				var dId = devId;
				var list = App.Prefs.LastResolutionsList;
				list.RemoveAll(x => x.monitorDevId == dId);
				App.Prefs.LastResolutionsList = list;
				return true;
			}

			/// <summary>
			/// Entries are matched on depth, size, flags and rate. A stored mode that is no longer
			/// listed is skipped, and the preference order is kept.
			/// </summary>
			public void readLastResolutions()
			{
				foreach (var item in App.Prefs.LastResolutionsList)
				{
					if (item.monitorDevId != devId)
						continue;
					var r = Resolutions.FirstOrDefault(x => 
						x.Mode.dmBitsPerPel == item.dmBitsPerPel &&
						x.Mode.dmPelsWidth == item.dmPelsWidth && x.Mode.dmPelsHeight == item.dmPelsHeight &&
						x.Mode.dmDisplayFlags == item.dmDisplayFlags &&
						x.Mode.dmDisplayFrequency == item.dmDisplayFrequency);
					if (r != null)
						LastResolutions.Add(r);
				}
			}

			/// <summary>
			/// Records _lastRes, the mode that was current before the change, at the front. Entries
			/// of the same size are removed first, and the oldest is dropped when five are held, so
			/// the list stays at most five long with no size repeated. The device's stored entries
			/// are then replaced by this list.
			/// </summary>
			public void updateLastResolutions()
			{
				LastResolutions.RemoveAll(x => x.Mode.dmPelsWidth == _lastRes.Mode.dmPelsWidth && x.Mode.dmPelsHeight == _lastRes.Mode.dmPelsHeight);
				if (LastResolutions.Count() == MAX_LAST_RESOLUTION_COUNT)
				{
					LastResolutions.RemoveAt(LastResolutions.Count - 1);
				}
				LastResolutions.Insert(0, _lastRes);
				var dId = devId;
				var list = App.Prefs.LastResolutionsList;
				list.RemoveAll(x => x.monitorDevId == dId);
				foreach(var lastRes in LastResolutions)
				{
					ResolutionInfoItem item = new ResolutionInfoItem()
					{
						monitorDevId = dId,
						dmBitsPerPel = lastRes.Mode.dmBitsPerPel,
						dmPelsWidth = lastRes.Mode.dmPelsWidth,
						dmPelsHeight = lastRes.Mode.dmPelsHeight,
						dmDisplayFlags = lastRes.Mode.dmDisplayFlags,
						dmDisplayFrequency = lastRes.Mode.dmDisplayFrequency,
						dmDisplayFixedOutput = lastRes.Mode.dmDisplayFixedOutput
					};
					list.Add(item);
				}
				App.Prefs.LastResolutionsList = list;
			}
		}

		#region processing rotation

		/// <summary>
		/// Tests each of the four orientations against the current mode with CDS_TEST and returns
		/// false at the first one the driver rejects; nothing is applied.
		/// </summary>
		private static bool isRotationSupported(string deviceName, DEVMODE currentMode)
		{
			// set the temp rotation parameters
			DEVMODE mode = currentMode;
			mode.dmFields |= DM.DM_DISPLAYORIENTATION;

			for (DisplayOrientationType ort = DisplayOrientationType.Default; ort <= DisplayOrientationType.Portrait_Flipped; ort++)
			{
				mode.dmDisplayOrientation = (int)ort;
				// Orientations an odd number of steps apart are at right angles, so width and
				// height swap; e.g. 1920x1080 at 0 is tested as 1080x1920 at 1.
				if (Math.Abs(mode.dmDisplayOrientation - currentMode.dmDisplayOrientation)%2 == 0)
				{
					mode.dmPelsWidth = currentMode.dmPelsWidth;
					mode.dmPelsHeight = currentMode.dmPelsHeight;
				}
				else // if 90 or -90 then swap width and height
				{
					mode.dmPelsWidth = currentMode.dmPelsHeight;
					mode.dmPelsHeight = currentMode.dmPelsWidth;
				}
				if (ChangeDisplaySettingsEx(deviceName, ref mode, IntPtr.Zero, CDS_TEST, IntPtr.Zero) != DISP_CHANGE_SUCCESSFUL)
				{
					Logging.PTLog("Rotation is not supported for display {0}", deviceName);
					return false;
				}
			}

			return true;
		}

		#endregion processing rotation

		/// <summary>
		/// Removes every entry with res's width and height, whatever its depth or rate.
		/// </summary>
		private static void removeDuplicates(List<ResolutionInfo> list, ResolutionInfo res)
		{
			Func<ResolutionInfo, bool> pred = x => x.Mode.dmPelsWidth == res.Mode.dmPelsWidth && x.Mode.dmPelsHeight == res.Mode.dmPelsHeight;
			ResolutionInfo c = list.FirstOrDefault(pred);
			while (c != null)
			{
				list.Remove(c);
				c = list.FirstOrDefault(pred);
			}
		}

		/// <summary>
		/// Compares depth, size, flags, rate and fixed output; orientation and the other fields are
		/// not compared.
		/// </summary>
		private static bool compareDevModes(DEVMODE mode, DEVMODE currentMode)
		{
			return
				 mode.dmBitsPerPel == currentMode.dmBitsPerPel &&
				 mode.dmPelsWidth == currentMode.dmPelsWidth &&
				 mode.dmPelsHeight == currentMode.dmPelsHeight &&
				 mode.dmDisplayFlags == currentMode.dmDisplayFlags &&
				 mode.dmDisplayFrequency == currentMode.dmDisplayFrequency &&
				 mode.dmDisplayFixedOutput == currentMode.dmDisplayFixedOutput;
		}

		/// <summary>
		/// Rebuilds monitor data with only Normal output modes and turns each monitor into one menu
		/// section: an optional title item, a recent submenu, the full list, a rotation submenu and
		/// a separator. IDs follow the block layout that processNewResolution decodes.
		/// </summary>
		public static TrayIconMenu getMenuItemsList()
		{
			getResolutionsInfo(OutputTypes.Normal, MIN_WIDTH, MIN_HEIGHT);

			TrayIconMenu alphaMenu = new TrayIconMenu();

			if (_monitors == null || _monitors.Count == 0)
				return alphaMenu;

			for(int j = 0; j < _monitors.Count; j++)
			{
				MonitorInfo monitor = _monitors[j];

				// Placeholder with isCurrent false. If no entry in either list is current, the
				// title and rotation checks fall back to their defaults.
				ResolutionInfo currentRes = new ResolutionInfo
				{
					isCurrent = false
				};

				// The current entry is shown checked and disabled, so clicking it sends no
				// command.
				var selectedItem = MenuItemConsts.MFS_CHECKED | MenuItemConsts.MFS_DEFAULT | MenuItemConsts.MFS_DISABLED;

				TrayIconMenu lastResSubMenu = new TrayIconMenu();
				if (monitor.LastResolutions.Count() > 0)
				{
					int lcount = Math.Min(monitor.LastResolutions.Count(), MAX_LAST_RESOLUTION_COUNT);
					// Recent entries occupy offsets 0 to lcount-1 of the block, and the clear item
					// sits at offset Count, which processNewResolution treats as clear.
					int bind = FIRST_ITEM_ID + j * RESOLUTION_LIST_SIZE;
					for (int i = 0; i < lcount; i++)
					{
						ResolutionInfo res = monitor.LastResolutions[i];
						if (res.isCurrent)
							currentRes = res;
						lastResSubMenu.AddMenuItem(res.ToString(), bind + i, res.isCurrent ? selectedItem : 0);
					}
					lastResSubMenu.AddSeparator();
					lastResSubMenu.AddMenuItem(Strings.clearMenu, bind + monitor.LastResolutions.Count(), 0);
				}


				TrayIconMenu resSubMenu = new TrayIconMenu();
				for (int i = 0; i < monitor.Resolutions.Count; i++)
				{
					ResolutionInfo res = monitor.Resolutions[i];
					if (res.isCurrent)
						currentRes = res;
					resSubMenu.AddMenuItem(res.ToString(), FIRST_ITEM_ID + j * RESOLUTION_LIST_SIZE + RESOLUTION_LIST_START + i, res.isCurrent ? selectedItem : 0);
				}

				TrayIconMenu orientationSubMenu = new TrayIconMenu();
				if (monitor.rotationSupported)
				{
					// Menu order is 0, 90, 180 and 270 degrees, mapped to orientation values 0, 3,
					// 2 and 1 as in rotToString; without a current entry, 0 is checked.
					int orInd = currentRes.isCurrent ? currentRes.Mode.dmDisplayOrientation : 0;
					orientationSubMenu.AddMenuItem(Strings.deg0, FIRST_ITEM_ID + j * RESOLUTION_LIST_SIZE + RESOLUTION_ROT_START, orInd == 0 ? selectedItem : 0);
					orientationSubMenu.AddMenuItem(Strings.deg90, FIRST_ITEM_ID + j * RESOLUTION_LIST_SIZE + RESOLUTION_ROT_START + 3, orInd == 3 ? selectedItem : 0);
					orientationSubMenu.AddMenuItem(Strings.deg180, FIRST_ITEM_ID + j * RESOLUTION_LIST_SIZE + RESOLUTION_ROT_START + 2, orInd == 2 ? selectedItem : 0);
					orientationSubMenu.AddMenuItem(Strings.deg270, FIRST_ITEM_ID + j * RESOLUTION_LIST_SIZE + RESOLUTION_ROT_START + 1, orInd == 1 ? selectedItem : 0);
				}

				string menuTitle = monitor.DisplayName;
				if (monitor.isPrimary)
				{
					menuTitle += String.Format(", {0}", Strings.primaryStr);
				}
				// With a known current mode, a disabled title item is added and the list submenu
				// is captioned with the current mode; otherwise the submenu carries the monitor
				// title.
				if (currentRes.isCurrent)
				{
					var itemFlags = MenuItemConsts.MFS_DISABLED;
					if (monitor.isPrimary)
					{
						itemFlags |= MenuItemConsts.MFS_DEFAULT;
					}
					alphaMenu.AddMenuItem(menuTitle, UNUSED_ID, itemFlags);
					menuTitle = currentRes.ToString();
				}
				if (monitor.LastResolutions.Count() > 0)
				{
					alphaMenu.AddSubmenu(Strings.recentResolutions, lastResSubMenu, 0);
				}
				alphaMenu.AddSubmenu(menuTitle, resSubMenu, 0);
				if (monitor.rotationSupported)
				{
					alphaMenu.AddSubmenu(Strings.rotationStr, orientationSubMenu, 0);
				}
				alphaMenu.AddSeparator();
			}

			return alphaMenu;
		}

		/// <summary>
		/// QUIT_ID asks the app to turn off; any other command is treated as a resolution or
		/// rotation ID.
		/// </summary>
		internal static void processMenuClick(int command)
		{
			if (command == QUIT_ID)
			{
				App.turnOffIfNoWindows();
				return;
			}

			processNewResolution(command);
		}

		/// <summary>
		/// Shared by processNewResolution, changeRotation and showNotification: the monitor acted
		/// on and its mode before the change, which feed the log text and the revert data.
		/// </summary>
		private static MonitorInfo _lastMonitor = new MonitorInfo();
		private static ResolutionInfo _lastRes = new ResolutionInfo { isCurrent = false };

		private static void showNotification(string title, bool showButtons)
		{
			var notify = new ToolboxCommon.Notifications.Notification(Strings.toolName, "pack://application:,,,/Images/appIcon.ico");
			notify.Title = title;
			if (showButtons)
			{
				notify.ActionButtonTitle = Strings.revert;
				notify.OtherButtonTitle = Strings.close;
				// The revert payload holds the device id, the earlier mode in toRegString form and
				// its orientation. It is serialized to JSON, then UTF-8 base64, so it fits in one
				// command-line argument for the relaunched executable.
				var serializeObj = new { DevId = _lastMonitor.devId, Resolution = _lastRes.toRegString(), Orientation = _lastRes.Mode.dmDisplayOrientation.ToString() };
				JavaScriptSerializer serializer = new JavaScriptSerializer();
				string jsonString = serializer.Serialize(serializeObj);
				var data64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
				notify.ButtonAction = new ExecuteAction(Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location), 
					string.Format("{0} {1}", App.NotificationRevertArg, data64));
			}
			notify.show();
			App.closeIfFinished();
		}

		private static void processNewResolution(int id)
		{
			// Decoding the example 9218: minus 4096 gives 5122, dividing by 4096 picks monitor 1,
			// and 5122 % 4096 = 1026 lies in the list quarter, giving entry 2.
			id = id - FIRST_ITEM_ID;
			var monitor = _monitors[id / RESOLUTION_LIST_SIZE];
			_lastMonitor = monitor;
			// The mode before the change, or a placeholder if no entry is marked current.
			_lastRes = monitor.Resolutions.FirstOrDefault(x => x.isCurrent) ?? new ResolutionInfo { isCurrent = false };
			int resIndex = id % RESOLUTION_LIST_SIZE;
			if (RESOLUTION_ROT_START <= resIndex && resIndex <= RESOLUTION_ROT_FINISH)
			{
				changeRotation(monitor, resIndex - RESOLUTION_ROT_START);
				return;
			}
			// The clear check comes before the range checks because the clear item's offset lies
			// inside the recent range.
			if (resIndex == monitor.LastResolutions.Count())
			{
				monitor.clearLastResolutions();
				return;
			}
			ResolutionInfo res = null;
			if (RESOLUTION_LIST_START <= resIndex && resIndex <= RESOLUTION_LIST_FINISH)
			{
				res = monitor.Resolutions[resIndex - RESOLUTION_LIST_START];
			}
			else if (RESOLUTION_PREVIOUS_START <= resIndex && resIndex < monitor.LastResolutions.Count())
			{
				res = monitor.LastResolutions[resIndex];
			}
			else
			{
				Logging.PTLog("Incorrect index");
				return;
			}
			// Both success and failure show a notification; only success offers revert.
			if (changeResolution(monitor, res) == DISP_CHANGE_SUCCESSFUL)
			{
				showNotification(String.Format(Strings.resolutionChanged, _lastMonitor.DisplayName, _lastRes, res), true);
			}
			else
			{
				showNotification(String.Format(Strings.resolutionChangeFailed, _lastMonitor.DisplayName, _lastRes, res), false);
			}
		}

		private static void changeRotation(MonitorInfo mon, int orientation)
		{
			// Starts from the current mode held in _lastRes, so callers must set it first; only
			// the orientation and, when needed, the size change.
			DEVMODE mode = _lastRes.Mode;
			int orientationFrom = mode.dmDisplayOrientation;
			mode.dmDisplayOrientation = orientation;
			string stringFrom = rotToString(orientationFrom);
			string stringTo = rotToString(orientation);

			// swap required
			if ((((orientation % 2) != 0) && ((orientationFrom % 2) == 0)) || (((orientation % 2) == 0) && ((orientationFrom % 2) != 0)))
			{
				// Reached when the two orientations differ in parity, i.e. a turn of 90 or 270
				// degrees; e.g. going from 0 to 3 turns 1920x1080 into 1080x1920.
				int swap = mode.dmPelsWidth;
				mode.dmPelsWidth = mode.dmPelsHeight;
				mode.dmPelsHeight = swap;
			}

			CEP.log(CEP.ACTION_START, new CEPDictionary {
					{ "Action", "ChangeRotation" },
					{ "From", String.Format("{0}x{1}, rot {2}", _lastRes.Mode.dmPelsWidth, _lastRes.Mode.dmPelsHeight, _lastRes.Mode.dmDisplayOrientation) },
					{ "to", String.Format("{0}x{1}, rot {2}", mode.dmPelsWidth, mode.dmPelsHeight, mode.dmDisplayOrientation) } });

			// apply this new rotation
			var result = ChangeDisplaySettingsEx(mon.Device.DeviceName, ref mode, IntPtr.Zero, CDS_DYNAMIC, IntPtr.Zero);
			if (result == DISP_CHANGE_SUCCESSFUL)
			{
				CEP.log(CEP.ACTION_STOP, new CEPDictionary {
					{ "Action", "ChangeRotation" },
					{ "Result", "Success" } });
			}
			else
			{
				CEP.log(CEP.ACTION_STOP, new CEPDictionary {
					{ "Action", "ChangeRotation" },
					{ "Result", String.Format("Failed: {0}", result) } });
			}
			if (result != DISP_CHANGE_SUCCESSFUL)
			{
				Logging.PTLog("Change rotation of {0} failed: {1}. {2}x{3}, Hz {4}, rot {5}", mon.Device.DeviceName, result, mode.dmPelsWidth, mode.dmPelsHeight, mode.dmDisplayFrequency, mode.dmDisplayOrientation);
			}

			if (result == DISP_CHANGE_SUCCESSFUL)
			{
				showNotification(String.Format(Strings.rotationChanged, mon.DisplayName,  stringFrom, stringTo), true);
			}
			else
			{
				showNotification(String.Format(Strings.rotationChangeFailed, mon.DisplayName, stringFrom, stringTo), false);
			}
		}

		/// <summary>
		/// Values 1, 2 and 3 map to 270, 180 and 90 degrees; any other value reads as 0.
		/// </summary>
		private static string rotToString(int rot)
		{
			switch (rot)
			{
				case 1: return Strings.deg270;
				case 2: return Strings.deg180;
				case 3: return Strings.deg90;
				default: return Strings.deg0;
			}
		}

		/// <summary>
		/// Applies res.Mode with CDS_DYNAMIC and returns the raw result, logging the start and the
		/// outcome and writing a log line on failure.
		/// </summary>
		private static long changeResolutionPhy(MonitorInfo mon, ResolutionInfo res)
		{
			CEP.log(CEP.ACTION_START, new CEPDictionary {
					{ "Action", "ChangeResolution" },
					{ "From", String.Format("{0}x{1}, rot {2}", _lastRes.Mode.dmPelsWidth, _lastRes.Mode.dmPelsHeight, _lastRes.Mode.dmDisplayOrientation) },
					{ "to", String.Format("{0}x{1}, rot {2}", res.Mode.dmPelsWidth, res.Mode.dmPelsHeight, res.Mode.dmDisplayOrientation) } });
			var result = ChangeDisplaySettingsEx(mon.Device.DeviceName, ref res.Mode, IntPtr.Zero, CDS_DYNAMIC, IntPtr.Zero);
			if (result == DISP_CHANGE_SUCCESSFUL)
			{
				CEP.log(CEP.ACTION_STOP, new CEPDictionary {
					{ "Action", "ChangeResolution" },
					{ "Result", "Success" } });
			}
			else
			{
				CEP.log(CEP.ACTION_STOP, new CEPDictionary {
					{ "Action", "ChangeResolution" },
					{ "Result", String.Format("Failed: {0}", result) } });
			}
			if (result != DISP_CHANGE_SUCCESSFUL)
			{
				Logging.PTLog("Change resolution of {0} failed: {1}. {2}x{3}, Hz {4}, rot {5}", mon.Device.DeviceName, result, res.Mode.dmPelsWidth, res.Mode.dmPelsHeight, res.Mode.dmDisplayFrequency, res.Mode.dmDisplayOrientation);
			}
			return result;
		}

		/// <summary>
		/// Only a successful change is added to the recent list.
		/// </summary>
		private static long changeResolution(MonitorInfo mon, ResolutionInfo res)
		{
			var result = changeResolutionPhy(mon, res);
			if (result == DISP_CHANGE_SUCCESSFUL)
				mon.updateLastResolutions();
			return result;
		}

		/// <summary>
		/// Reverses the notification payload: it decodes the base64 and JSON, rebuilds _monitors,
		/// then finds the monitor by devId. A stored orientation that differs from the current one
		/// takes precedence over the resolution; otherwise the mode whose toRegString matches
		/// exactly is applied. Bad input, such as invalid base64 or a missing key, is caught and
		/// logged.
		/// </summary>
		internal static void revert(string storedInfo)
		{
			try
			{
				string decodedData = Encoding.UTF8.GetString(Convert.FromBase64String(storedInfo));
				var dict = new JavaScriptSerializer().Deserialize<IDictionary<string, string>>(decodedData);
				string devId = dict["DevId"];
				string resString = dict["Resolution"];

				getResolutionsInfo(OutputTypes.Normal, MIN_WIDTH, MIN_HEIGHT);

				foreach (var monitor in _monitors)
				{
					if (monitor.devId != devId)
						continue;
					// A rotation is turned back from the current mode, as the rotation menu turns it.
					var current = monitor.Resolutions.FirstOrDefault(x => x.isCurrent);
					// int.Parse throws on a non-numeric value, which the catch below logs.
					if (dict.TryGetValue("Orientation", out var orientation) && current != null && int.Parse(orientation) != current.Mode.dmDisplayOrientation)
					{
						_lastMonitor = monitor;
						_lastRes = current;
						changeRotation(monitor, int.Parse(orientation));
						return;
					}
					foreach (var res in monitor.Resolutions)
					{
						if (res.toRegString() == resString)
						{
							_lastMonitor = monitor;
							// Setting _lastRes to the current mode means this revert is itself
							// recorded in recent resolutions.
							_lastRes = monitor.Resolutions.FirstOrDefault(x => x.isCurrent) ?? new ResolutionInfo { isCurrent = false };
							changeResolution(monitor, res);
							return;
						}
					}
				}

				Logging.PTLog("Can't prcess revert. Resolution not found: " + devId + " - " + resString);
			}
			catch (Exception exc)
			{
				Logging.PTLog(string.Format("Failed to process revert command {0}: {1}", storedInfo, exc));
			}
		}
	}
}
