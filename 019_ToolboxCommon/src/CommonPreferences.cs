/*
 * Holds settings shared by the agent and the tools as dependency properties of a ToolPreferences
 * subclass created with the name "Common". Every dependency property change is forwarded as an
 * INotifyPropertyChanged notification. Once a first listener subscribes and a key is open, a
 * registry change notification triggers a reload on the dispatcher, and the reloaded values flow
 * back out through the same notifications. Besides plain values, it keeps a ';'-separated list of
 * tool ids and a serialized list of display devices, which is cached in memory after the first
 * read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ToolboxCommon
{
    /// <summary>
    /// Settings shared by the agent and the tools, under Tools\Common. The first PropertyChanged
    /// handler starts a watch on the key, so values written by other processes are reloaded.
    /// </summary>
    public class CommonPreferences : ToolPreferences, INotifyPropertyChanged
    {
        /// <summary>
        /// Each default here is what a property reads before anything is stored or loaded; the two
        /// date settings start at DateTime.MinValue.
        /// </summary>
        public static readonly DependencyProperty executedToolsProp = DependencyProperty.Register("ExecutedTools", typeof(string), typeof(CommonPreferences), new PropertyMetadata(""));
        public static readonly DependencyProperty ToolsToRestoreProp = DependencyProperty.Register("ToolsToRestore", typeof(string), typeof(CommonPreferences), new PropertyMetadata(""));
        public static readonly DependencyProperty hideNewLabelsProp = DependencyProperty.Register("hideNewLabels", typeof(string), typeof(CommonPreferences), new PropertyMetadata(""));
        public static readonly DependencyProperty DisabledInVmDialogShownProp = DependencyProperty.Register("DisabledInVmDialogShown", typeof(bool), typeof(CommonPreferences), new PropertyMetadata(false));
        public static readonly DependencyProperty RemindToCleanDriveProp = DependencyProperty.Register("RemindToCleanDrive", typeof(bool), typeof(CommonPreferences), new PropertyMetadata(true));
        public static readonly DependencyProperty CleanDriveShowNotifDateProp = DependencyProperty.Register("CleanDriveShowNotifDate", typeof(DateTime), typeof(CommonPreferences), new PropertyMetadata(DateTime.MinValue));
        public static readonly DependencyProperty LastCleanDateProp = DependencyProperty.Register("LastCleanDate", typeof(DateTime), typeof(CommonPreferences), new PropertyMetadata(DateTime.MinValue));
        public static readonly DependencyProperty AutoDetectDisplaysProp = DependencyProperty.Register("AutoDetectDisplays", typeof(bool), typeof(CommonPreferences), new PropertyMetadata(true));
        /// <summary>
        /// Holds the DisplayIDs list in serialized form; it is null until something is stored.
        /// </summary>
        public static readonly DependencyProperty DisplayIDsDataProp = DependencyProperty.Register("DisplayIDsData", typeof(byte[]), typeof(CommonPreferences), new PropertyMetadata(null));
        public static readonly DependencyProperty startSearchKeywordLenProp = DependencyProperty.Register("startSearchKeywordLen", typeof(int), typeof(CommonPreferences), new PropertyMetadata(3));

        public CommonPreferences() : base("Common")
        {
        }

        /// <summary>
        /// Ids of the tools run at least once, separated by ';'.
        /// </summary>
        public string ExecutedTools { get { return GetValue(executedToolsProp) as string; } set { SetValue(executedToolsProp, value); } }
        public string ToolsToRestore { get { return GetValue(ToolsToRestoreProp) as string; } set { SetValue(ToolsToRestoreProp, value); } }
        public string hideNewLabels { get { return GetValue(hideNewLabelsProp) as string; } set { SetValue(hideNewLabelsProp, value); } }
        public bool DisabledInVmDialogShown { get { return (bool)GetValue(DisabledInVmDialogShownProp); } set { SetValue(DisabledInVmDialogShownProp, value); } }
        public bool RemindToCleanDrive { get { return (bool)GetValue(RemindToCleanDriveProp); } set { SetValue(RemindToCleanDriveProp, value); } }
        public DateTime CleanDriveShowNotifDate { get { return (DateTime)GetValue(CleanDriveShowNotifDateProp); } set { SetValue(CleanDriveShowNotifDateProp, value); } }
        public DateTime LastCleanDate { get { return (DateTime)GetValue(LastCleanDateProp); } set { SetValue(LastCleanDateProp, value); } }
        public bool AutoDetectDisplays { get { return (bool)GetValue(AutoDetectDisplaysProp); } set { SetValue(AutoDetectDisplaysProp, value); } }
        public byte[] DisplayIDsData { get { return GetValue(DisplayIDsDataProp) as byte[]; } set { SetValue(DisplayIDsDataProp, value); } }
        public int startSearchKeywordLen { get { return (int)GetValue(startSearchKeywordLenProp); } set { SetValue(startSearchKeywordLenProp, value); } }

        /// <summary>
        /// Empty entries are dropped, so a null value, an empty string or a doubled ';' yields no
        /// blank ids: "a;;b" gives a and b.
        /// </summary>
        public IEnumerable<string> ExecutedToolsList => (ExecutedTools ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        public HashSet<string> getExecutedToolsSet()
        {
            // Duplicates in the stored string collapse into one entry in the set.
            return new HashSet<string>(ExecutedToolsList);
        }

        public void addToolToExecutedList(string toolId)
        {
            // Reloaded first: other processes add to the same list.
            load(executedToolsProp);
            // Null or empty ids, and ids already listed, leave the value untouched, so this method
            // never adds the same id twice.
            if (string.IsNullOrEmpty(toolId) || ExecutedToolsList.Contains(toolId))
                return;
            // Example: "a;b" plus "c" stores "a;b;c". The setter goes through SetValue, which
            // raises OnPropertyChanged and so notifies listeners.
            ExecutedTools = string.Join(";", ExecutedToolsList.Concat(new[] { toolId }));
        }

        /// <summary>
        /// Cache of the deserialized list. ForgetAllDisplayIDs clears this same instance in place,
        /// so any caller holding the list sees the change.
        /// </summary>
        private List<DisplayDevice> _displayIDs;

        /// <summary>
        /// Read once from DisplayIDsData; changes are stored by SaveAllDisplayIDs.
        /// </summary>
        public List<DisplayDevice> DisplayIDs => _displayIDs ?? (_displayIDs = BinarySerializer<DisplayDevice>.Serialize(DisplayIDsData));

        public void SaveAllDisplayIDs()
        {
            // Replaces the stored bytes with the current contents of the cached list; edits made
            // to DisplayIDs reach DisplayIDsData only when this runs.
            DisplayIDsData = BinarySerializer<DisplayDevice>.DeSerialize(DisplayIDs);
        }

        /// <summary>
        /// Shows a stored folder value: "#n" names a known folder (see FolderPreferences), any
        /// other value is a path.
        /// </summary>
        public static string prepareFolderPath(string value, PreferencesOutputFolders folder, FolderCheckAction check)
        {
            // Example: "#3" parses to 3 and is looked up as a KnownFolders value. A "#" followed
            // by a non-number, or an index missing from FolderPreferences.folders, falls through
            // and returns the raw value. A known folder without a path shows its display name
            // instead.
            if (value != null && value.StartsWith("#") && int.TryParse(value.Substring(1), out int idx)
                && FolderPreferences.folders.TryGetValue((KnownFolders)idx, out FolderInfo info))
                return info.path ?? info.displayName;
            return value;
        }

        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Signalled by RegNotifyChangeKeyValue. The thread pool wait on it stays registered, so
        /// onRegistryChange runs once per signal.
        /// </summary>
        private readonly AutoResetEvent _changeEvn = new AutoResetEvent(false);

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Only the first subscriber starts the watch, and only when the base class holds
                // an open key. With RegKey null, handlers still get changes made in this process.
                if (_propertyChanged == null && RegKey != null)
                {
                    // A timeout of -1 waits without limit; false keeps the wait registered for
                    // repeated signals instead of firing once.
                    ThreadPool.RegisterWaitForSingleObject(_changeEvn, onRegistryChange, null, -1, false);
                    watchRegKey();
                }
                _propertyChanged += value;
            }
            remove { _propertyChanged -= value; }
        }

        private void watchRegKey()
        {
            // Asks for one asynchronous notification of value changes on this key only, not its
            // subkeys. The notification is delivered by signalling the event and reports a single
            // change, which is why onRegistryChange arms it again.
            Win32Api.RegNotifyChangeKeyValue(RegKey.Handle.DangerousGetHandle(), false,
                Win32Api.RegNotifyFlags.REG_NOTIFY_CHANGE_LAST_SET, _changeEvn.SafeWaitHandle.DangerousGetHandle(), true);
        }

        private void onRegistryChange(object state, bool timedOut)
        {
            // This runs on a thread pool thread, so load() is handed to the dispatcher, because a
            // DependencyObject can only be accessed from the thread that owns it.
            Utils.execInDispatcher(() =>
            {
                try
                {
                    load();
                }
                catch (Exception e)
                {
                    // A failed reload is only logged.
                    Logging.PTLog("Failed to reload common preferences: {0}", e);
                }
            });
            // Re-armed at once, without waiting for the reload; changes made in the meantime
            // signal the event again.
            watchRegKey();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Every dependency property change, whether from a setter or a reload, is forwarded
            // under its registered name, e.g. "ExecutedTools", which is what bindings on this
            // object listen for.
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.Property.Name));
        }

        /// <summary>
        /// Forgets every remembered display and stores the empty list.
        /// </summary>
        public void ForgetAllDisplayIDs()
        {
            // Loads the cached list first if needed, clears it in place, and then stores the empty
            // list.
            DisplayIDs.Clear();
            SaveAllDisplayIDs();
        }
    }
}
