/*
 * Asks whether presentation mode should be used on a newly attached monitor and records the answer
 * per EDID in App.CommonPrefs.DisplayIDs. The constructor fills the mode list and stores the
 * monitor. The two buttons set Enabled and close the window. The closed handler then writes the
 * entry, saves all display IDs and sets IsClosed. Enabling also starts the presentation mode tool
 * unless shared memory shows it running in the background.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolboxCommon;
using Agent.Properties;
using StateCommon;

namespace Agent
{
	/// <summary>
	/// Interaction logic for NewDisplayPmWindow.xaml
	/// </summary>
	public partial class NewDisplayPmWindow : AuxWindow
	{
		public MonitorInfo NewMonitor;

		public bool IsClosed = false;

		/// <summary>
		/// Set only when the window opens while presentation mode is already running; it then
		/// forces the remembered flag on whenever the device is enabled.
		/// </summary>
		bool IsAutomatic;

		/// <summary>
		/// Stays false unless the enable button closed the window, so closing it any other way
		/// records the device as disabled.
		/// </summary>
		bool Enabled = false;

		public NewDisplayPmWindow() : base()
		{
			InitializeComponent();
			acceptClose();
		}

		public NewDisplayPmWindow(MonitorInfo newMonitor, bool alreadyRunning) : this()
		{
			Logging.LOGEXT("New display presentation mode opened : " + newMonitor.deviceName);

			List<string> presModeList = new List<string> { Strings.presModePt1, Strings.presModePt2, Strings.presModePt3 };
			PresFunctionsList.ItemsSource = presModeList;

			NewMonitor = newMonitor;
			if (alreadyRunning)
			{
				modifyWindowForPMEnabledAlready();

				IsAutomatic = true;
			}
		}

		/// <summary>
		/// Only the first entry with a matching edid is updated; a new entry is added only when
		/// none matches, so repeated closes never duplicate a device.
		/// </summary>
		void addRememberedDevice(bool enable)
		{
			//go through the list of items regardless of enabled or not to see if one of them has this edid and update the remember option 
			DisplayDevice found = App.CommonPrefs.DisplayIDs.Where(x => x.edid == NewMonitor.edid).FirstOrDefault();
			// Example: checkbox unchecked, IsAutomatic true, enable true gives remember true; with
			// enable false, remember depends only on the checkbox.
			bool remember = (chkrememberDisplay.IsChecked ?? false) || (IsAutomatic && enable);

			if (null == found)
			{
				App.CommonPrefs.DisplayIDs.Add(new DisplayDevice()
				{
					edid = NewMonitor.edid,
					enabled = enable,
					rememember = remember
				});
			}
			else
			{
				found.enabled = enable;
				found.rememember = remember;
			}

			Logging.LOGEXT(string.Format("Addition of device: EDID {0} Device Name {1} Enabled {2} Remembered {3}",
				NewMonitor.edid,
				NewMonitor.deviceName,
				enable,
				remember));

			if (enable)
			{
				//run the presentaion mode tool only when it isn't already running.
				RunningMode mode = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);
				if (!mode.HasFlag(RunningMode.Background))
				{
					PresentatonModeDetectLogic.execPMTool();
				}
			}
		}

		void modifyWindowForPMEnabledAlready()
		{
			titleEnablePresQ.Text = Strings.presModeDisplayTitleRunning;
		}

		void Wnd_Closed(object sender, EventArgs e)
		{
			// The entry must be written before SaveAllDisplayIDs, or the save would miss this
			// monitor's choice.
			addRememberedDevice(Enabled);

			App.CommonPrefs.SaveAllDisplayIDs();

			IsClosed = true;
		}

		void cancelButtonClick(object sender, RoutedEventArgs e)
		{
			Enabled = false;

			Close();
		}

		void enableButtonClick(object sender, RoutedEventArgs e)
		{
			Enabled = true;

			Close();
		}

		void logoClick(object sender, MouseButtonEventArgs e)
		{
			Process.Start(Links.ElratixLogoUrl);
			e.Handled = true;
		}
	}
}
