/*
 * Dialog that asks whether to turn on presentation mode for a newly detected monitor. The enable
 * and cancel buttons record the choice and close the window; the Closed handler then writes the
 * choice into App.CommonPrefs.DisplayIDs, matched by the monitor's edid, and saves the list.
 * Enabling also starts the PresentationMode component unless shared memory shows it is running in
 * the background. Opening with alreadyRunning changes the title and makes an enable choice
 * remembered without the checkbox, and IsClosed tells callers when the dialog is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ToolboxCommon;
using System.Windows.Interop;
using StateCommon;

namespace Agent
{
    /// <summary>
    /// Interaction logic for DisplayPresentationMode.xaml
    /// </summary>
    public partial class NewDisplayPresentationMode : Window
    {
        public MonitorInfo NewMonitor;
        public bool IsClosed = false;
        /// <summary>
        /// Set when the dialog opens with presentation mode already running.
        /// </summary>
        bool IsAutomatic = false;
        /// <summary>
        /// Stays false unless the enable button was used, so any other way of closing saves the
        /// display as disabled.
        /// </summary>
        private bool Enabled = false;
        public NewDisplayPresentationMode(MonitorInfo newMonitor, bool alreadyRunning)
        {
            InitializeComponent();
            Logging.PTLogExt("New display presentation mode opened : {0}", newMonitor.deviceName);
            var items = new List<string>();
            items.Add(Properties.Strings.presModePt1);
            items.Add(Properties.Strings.presModePt2);
            items.Add(Properties.Strings.presModePt3);
            PresFunctionsList.ItemsSource = items;
            NewMonitor = newMonitor;
            if (alreadyRunning)
            {
                modifyWindowForPMEnabledAlready();
                IsAutomatic = true;
            }
            
            setUIKitProperties();
        }
        
        private void setUIKitProperties()
        {
            ThemeUIKitHelper helper = new ThemeUIKitHelper(Theme.Dark);
            helper.SetButtonProperties(cancelBtn, Colour.Colour_1);
            helper.SetButtonProperties(enableBtn, Colour.Brand_Colour);
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Enabled = false;
            Close();
        }

        private void enableBtn_Click(object sender, RoutedEventArgs e)
        {
            Enabled = true;
            Close();
        }

        private void addRememberedDevice(bool enable)
        {
            // Matches on edid; an existing entry is updated in place, otherwise a new one is
            // added.
            var deviceInList = App.CommonPrefs.DisplayIDs.Where(x => x.edid == NewMonitor.edid).FirstOrDefault();

            bool remember = false;
            // IsChecked is a nullable bool, so a null state counts as unchecked; enabling in the
            // automatic case is remembered even without the box.
            if (chkrememberDisplay.IsChecked == true || (IsAutomatic && enable))
                remember = true;

            if (deviceInList == null)
                App.CommonPrefs.DisplayIDs.Add(new DisplayDevice { edid = NewMonitor.edid, enabled = enable, rememember = remember });
            else
            {
                deviceInList.enabled = enable;
                deviceInList.rememember = remember;
            }
            
            if (enable)
            {
                // Starts PresentationMode only when the running-mode flags read from shared memory
                // lack Background.
                var runningMode = SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID);
                if (!runningMode.HasFlag(RunningMode.Background))
                    Utils.runToolboxComponent("PresentationMode", new string[0]);
            }
        }

        private void modifyWindowForPMEnabledAlready()
        {
            titleEnablePresQ.Text = Properties.Strings.presModeDisplayTitleRunning;
        }
        
        private void Wnd_Closed(object sender, EventArgs e)
        {
            // Runs on every close, so the choice is stored and saved whichever path closed the
            // window.
            addRememberedDevice(Enabled);
            App.CommonPrefs.SaveAllDisplayIDs();
            
            IsClosed = true;
        }
        
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags the window only when no child control already handled the mouse press.
            if (!e.Handled)
                DragMove();
        }
        
        private void cancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
