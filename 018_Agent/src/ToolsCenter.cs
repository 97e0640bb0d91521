/*
 * Keeps the agent's in-memory catalog of installed tools, saves it to a per-user local cache
 * folder and reloads it at startup. The cache is one file of XML documents plus one image file per
 * tool or group. init creates the agent's own entry, loads the cache, subscribes to preference
 * changes and then settles the "new" labels. prepareToolsInfo filters the catalog by the tool set,
 * sorts it by name and brings the Start Menu shortcuts in line with it. A background thread
 * rescans the executables in a separate AppDomain and adds or removes tools. Packets from the
 * tools Server are routed by command, and any UI work is pushed onto the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;
using Agent.Overlays;
using Agent.Properties;
using StateCommon;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using LicenseManager = ToolboxCommon.License.LicenseManager;
using Strings = Agent.Properties.Strings;

namespace Agent {
	static class ToolsCenter {
		internal static readonly List<string> DONT_CLOSE_PTB_TOOLS = new List<string> {
			"DoNotSleep", "HideDesktop", "DoNotDisturb", "DisableCamera", "MuteMicrophone", "PresentationMode", "SwitchResolution", "EnergySaver",
		};

		internal static readonly List<string> FORCE_CLOSE_PANEL_TOOLS = new List<string> {
			"CaptureArea",
		};

		internal static readonly int MAX_RECENT_TOOLS = 8;
		internal static readonly int MAX_TOOLS_IN_ROW = 4;

		/// <summary>
		/// The tool catalog. After prepareToolsInfo it is sorted by toolName. toolID is kept unique
		/// when loading from the cache and when the background loop adds entries. Tools, the
		/// preference handler and the background loop lock it.
		/// </summary>
		static List<ToolInfo> _tools = new List<ToolInfo>();
		/// <summary>
		/// The packet source for toolsConnector_DataReceived. The handler is attached in the static
		/// constructor; run and stop start and stop it.
		/// </summary>
		static Server _toolsConnector = new Server();
		/// <summary>
		/// Raw image bytes keyed by lowercased cache file name, such as a tool ID plus ".tool".
		/// saveToolsCache writes each entry back as a file of that name.
		/// </summary>
		static Dictionary<string,byte[]> _cachedImages = new Dictionary<string, byte[]>();

		static readonly string TOOLS_CACHE_PATH = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"ElratixToolbox\\Agent\\ToolsCache");
		internal static readonly string groupExtension = ".group";
		internal static readonly string toolExtension = ".tool";
		/// <summary>
		/// The one file that holds the serialized ToolInfo documents of every cached tool.
		/// </summary>
		static readonly string toolInfoFile = "tools.info";

		/// <summary>
		/// Updater text kept by processUpdaterData when the banner cannot be shown yet.
		/// </summary>
		internal static string UpdaterInfo { get; private set; }

		internal static bool HasTools => _tools.Count != 0;
		/// <summary>
		/// Returns a copy taken under the lock, so callers can enumerate it while the background
		/// loop changes _tools.
		/// </summary>
		internal static IEnumerable<ToolInfo> Tools { get { lock(_tools) { return _tools.ToList(); } } }
		internal static StorableToolsList Favs { get; }
		internal static StorableToolsList Permanents { get; }
		internal static RecentsList Recents { get; }
		internal static bool InLoading { get; private set; }

		/// <summary>
		/// Non-null while readActualToolInfoLoop runs. The loop clears it itself when it ends.
		/// </summary>
		static Thread _readActualInfoThread = null;
		/// <summary>
		/// Polled by the loop between executables, so a cancel only takes effect after the current
		/// module has been read.
		/// </summary>
		static bool _cancelReadActualInfo = false;
		internal static bool IsInReadActualInfo => _readActualInfoThread != null;

		/// <summary>
		/// An empty previous version is treated as a clean installation. In that case no tool keeps
		/// a "new" label.
		/// </summary>
		static bool isClearInstallation => string.IsNullOrEmpty( ToolInfoExtractor.PreviousVersion );

		//================================================
		static ToolsCenter() {
			Favs = new StorableToolsList(App.Prefs, AgentPreferences.FavoriteToolsProp);
			Permanents = new StorableToolsList(App.Prefs, AgentPreferences.PermanentToolsProp);
			Recents = new RecentsList();

			// Attached once here, so the handler is already in place before run starts the server.
			_toolsConnector.DataReceived += toolsConnector_DataReceived;
		}

		public static ToolInfo AgentToolInfo { get; private set; }
		//================================================
		internal static void init() {
			// The agent's own entry. It is never added to _tools and so is never cached, filtered
			// or given a shortcut.
			AgentToolInfo = new ToolInfo {toolID = "TelneMex", toolName = Strings.openElratixToolboxWindow};
			AgentToolInfo.assignSingleImage(new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/ObvitorToolbox;component/Images/appIcon.ico")));

			// The cache must be loaded before prepareNewToolsList so that the labels are settled
			// for the cached tools.
			loadCachedInfos();

			App.CommonPrefs.PropertyChanged += CommonPrefs_PropertyChanged;

			prepareNewToolsList();
		}
		//================================================
		internal static void saveToolsCache() {
			//create directory
			try {
				// CreateDirectory does nothing if the folder exists. If it fails, nothing at all
				// is saved.
				Directory.CreateDirectory(TOOLS_CACHE_PATH);
			} catch (Exception e) {
				Logging.PTLog("Can't create directory for cache: {0}", e);
				return;
			}
			//write tools infos
			try {
				using(FileStream toolsInfoStream = File.Create(Path.Combine(TOOLS_CACHE_PATH, toolInfoFile))) {
					// Each ToolInfo becomes its own XML document with its own declaration,
					// followed by CRLF. loadCachedInfos relies on this and splits the file at
					// every "<?xml".
					StringBuilder strBld = new StringBuilder(65535);
					XmlSerializer reader = new XmlSerializer(typeof(ToolInfo));
					System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings {
						Encoding = Encoding.UTF8,
						Indent = true,
						IndentChars = "  ",
						NewLineChars = "\r\n",
					};
					using(StringWriter wrt = new StringWriter(strBld)) {
						foreach(ToolInfo info in _tools) {
							using(System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(strBld, settings)) {
								reader.Serialize(xmlWriter, info);
								xmlWriter.Flush();
							}
							strBld.Append("\r\n");
						}
					}
					// The whole text is written in one go. File.Create has already truncated any
					// older file.
					byte[] toolsInfoData = Encoding.UTF8.GetBytes(strBld.ToString());
					toolsInfoStream.Write(toolsInfoData, 0, toolsInfoData.Length);
				}
			} catch (Exception e) {
				Logging.PTLog("Can't save tool's cache: {0}", e);
			}
			//write tools images
			try {
				// Lists the existing image files so that files with no cache entry can be deleted.
				// For example, if the folder holds a.tool and b.tool but _cachedImages holds only
				// a.tool, a.tool is rewritten and b.tool is deleted.
				List<string> toolFiles = new List<string>(Directory.GetFiles(TOOLS_CACHE_PATH, "*" + toolExtension));
				toolFiles.AddRange(Directory.GetFiles(TOOLS_CACHE_PATH, "*" + groupExtension));
				foreach(KeyValuePair<string, byte[]> pair in _cachedImages) {
					string fileName = Path.Combine(TOOLS_CACHE_PATH, pair.Key);
					using(FileStream fs = File.Create(fileName)) {
						fs.Write(pair.Value, 0, pair.Value.Length);
						// The match ignores case because the cache keys are lowercased while the
						// names on disk may not be.
						string file2delete = toolFiles.FirstOrDefault(x=>x.Equals(fileName, StringComparison.InvariantCultureIgnoreCase));
						if(!String.IsNullOrEmpty(file2delete)) {
							toolFiles.Remove(file2delete);
						}
					}
				}
				foreach(string file in toolFiles)
					File.Delete(file);//delete tools that not be in collection
			} catch (Exception e) {
				Logging.PTLog("Can't save image to cache: {0}", e);
			}
		}
		//================================================
		private static void loadCachedInfos() {
			//no cache
			if (!Directory.Exists(TOOLS_CACHE_PATH)) {
				// With no cache folder the catalog stays empty, and init still goes on to settle
				// the labels.
				return;
			}
			//load tools infos
			try {
				using(StreamReader toolsInfoFS = File.OpenText(Path.Combine(TOOLS_CACHE_PATH, toolInfoFile))) {
					XmlSerializer reader = new XmlSerializer(typeof(ToolInfo));
					string data = toolsInfoFS.ReadToEnd();
					// Splits the text at each XML declaration. indTo is the next "<?xml" after
					// indFrom, and the chunk runs up to it or to the end of the text. Assigning
					// indTo = -1 to indFrom ends the loop. For "<?xml..A..<?xml..B..", the first
					// pass takes A, the second takes B, and then the loop stops.
					for(int indFrom=0, indTo; indFrom >= 0; indFrom = indTo) {
						indTo = data.IndexOf("<?xml", indFrom + 1);
						string xmlData = (indTo < 0 ? data.Substring(indFrom) : data.Substring(indFrom, indTo - indFrom)).Trim();
						if(String.IsNullOrEmpty(xmlData)) {
							// continue still runs indFrom = indTo, so a blank chunk cannot stall
							// the loop.
							continue;
						}
						using(StringReader strReader = new StringReader(xmlData)) {
							try {
								ToolInfo info = reader.Deserialize(strReader) as ToolInfo;
								// The first entry with a given toolID wins and later duplicates
								// are dropped. A chunk that fails to deserialize is logged and
								// skipped.
								if(_tools.FirstOrDefault(x => x.toolID == info.toolID) == null) {
									_tools.Add(info);
								}
							} catch(Exception e) {
								Logging.PTLog("Can't deserialize: {0}", e);
							}
						}
					}
				}
				//load tools images
				List<string> toolFiles = new List<string>(Directory.GetFiles(TOOLS_CACHE_PATH, "*" + toolExtension));
				// Both tool and group image files are loaded without replacing keys that are
				// already present. A file that cannot be read is skipped silently.
				toolFiles.AddRange(Directory.GetFiles(TOOLS_CACHE_PATH, "*" + groupExtension));
				foreach(string fileName in toolFiles) {
					try {
						using(FileStream fs = File.OpenRead(fileName)) {
							byte[] imgData = new byte[fs.Length];
							fs.Read(imgData, 0, imgData.Length);
							addCachedImage(Path.GetFileName(fileName), imgData);
						}
					} catch(Exception) {
					}
				}
			} catch (Exception) {
			}
			//assign images to tools
			foreach(ToolInfo info in _tools) {
				// If any tool cannot build its image, both the catalog and the images are thrown
				// away and prepareToolsInfo is skipped. init then ends with no tools until a later
				// load fills them in.
				if(!info.loadImageFromData()) {
					//something wrong
					_cachedImages.Clear();
					_tools.Clear();
					return;
				}
			}
			prepareToolsInfo( true );
		}
		//================================================
		internal static void clearAll() {
			_tools.Clear();
			_cachedImages.Clear();
		}
		//================================================
		internal static void loadToolsInfos( bool loadImages ) {
			// InLoading is true only while the list is cleared and refilled. The extractor fills
			// the emptied _tools in place.
			InLoading = true;
			clearAll();
			ToolInfoExtractor.loadToolsInfo( _tools, loadImages );
			prepareToolsInfo( loadImages );
			InLoading = false;
			GC.Collect();
		}
		//================================================
		private static void prepareToolsInfo( bool loadImages ) {
			// A null tool set means no filtering. Otherwise tools not in the set are removed. i
			// only advances when a tool is kept, because RemoveAt shifts the next item into slot
			// i.
			string[] toolSetTools = ToolSets.Tools;
			if(null != toolSetTools) {
				for(int i=0;i<_tools.Count; ) {
					if( toolSetTools.Contains(_tools[i].toolID) ) {
						i++;
						continue;
					}
					_tools.RemoveAt(i);
				}
			}
			// Sorted in place by name, so every toolName must be non-null.
			_tools.Sort((x,y) => x.toolName.CompareTo(y.toolName));
			actualizeShortcuts();
		}
		//================================================
		private static void actualizeShortcuts() {
			// The shortcut folder sits under the user's Start Menu Programs folder. It is created
			// if it is missing.
			string shortcutFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
			shortcutFolderPath = Path.Combine(shortcutFolderPath, CommonDefines.DefaultStartMenuPath);
			if(!Directory.Exists(shortcutFolderPath)) {
				Directory.CreateDirectory(shortcutFolderPath);
			}

			List<ToolInfo> relevantList = new List<ToolInfo>();
			string[] toolSetTools = ToolSets.Tools;

			// Checks each existing .lnk file. One that cannot be read, or that points to no known
			// tool, is deleted. One that points to a tool is kept only if the tool is allowed and
			// the shortcut already has the name toolName.lnk, the tool's description and empty
			// arguments. Otherwise it is deleted and, if the tool is allowed, recreated with the
			// expected name.
			foreach(string lnk in Directory.GetFiles(shortcutFolderPath, "*.lnk")) {
				object shortcutObj = readShortcutFromFile(lnk);
				bool reCreate = false;
				bool bCreate = false;
				if(null == shortcutObj) {
					reCreate = true;
				} else {
					try {
						// The shell link is late-bound, so its properties are read by name:
						// Target, then Target.Path.
						object Target = shortcutObj.GetType().InvokeMember("Target", System.Reflection.BindingFlags.GetProperty, null, shortcutObj, null );
						string exePath = Target.GetType().InvokeMember("Path", System.Reflection.BindingFlags.GetProperty, null, Target, null ) as string;
						// installPath is compared without regard to case, and it must be non-null
						// on every tool.
						ToolInfo tool = _tools.FirstOrDefault(x => x.installPath.Equals(exePath, StringComparison.InvariantCultureIgnoreCase));
						if(null != tool) {
							bCreate = (null == toolSetTools || toolSetTools.Contains(tool.toolID));
							string lnkName = tool.toolName+".lnk";
							string toolDescr = shortcutObj.GetType().InvokeMember("Description", System.Reflection.BindingFlags.GetProperty, null, shortcutObj, null ) as string;
							string toolArgs = shortcutObj.GetType().InvokeMember("Arguments", System.Reflection.BindingFlags.GetProperty, null, shortcutObj, null ) as string;
							if(bCreate && Path.GetFileName(lnk) == lnkName && tool.description == toolDescr && toolArgs == "") {
								//nothing to do
								relevantList.Add(tool);
								continue;
							}
							//remove
							File.Delete(lnk);
							if(bCreate) {
								ShellApi.CreateShortcut(tool.installPath, Path.Combine(shortcutFolderPath, lnkName), "", tool.description);//recreate
								relevantList.Add(tool);
							}
						} else {
							//no tools with this path
							reCreate = true;
						}
					} catch(Exception e) {
						reCreate = true;
						Logging.PTLogExt("Can't process old shortcut file {0}\n{1}", lnk, e);
					}
				}
				if(reCreate) {
					//try delete this files
					try {
						File.Delete(lnk);
					} catch(Exception e) {
						Logging.PTLogExt("Can't remove old shortcut file {0}\n{1}", lnk, e);
					}
				}
			}
			//create new items
			foreach(ToolInfo info in _tools) {
				// relevantList holds the tools whose shortcut is already correct. Each match is
				// taken out of the list and its creation is skipped.
				int ind = relevantList.IndexOf(info);
				if(ind>=0) {
					relevantList.RemoveAt(ind);
					continue;
				}
				if(null == toolSetTools || toolSetTools.Contains(info.toolID)) {
					string lnkName = info.toolName+".lnk";
					lnkName = Path.Combine(shortcutFolderPath, lnkName);
					// An existing file with the same name is not overwritten.
					if(!File.Exists(lnkName)) {//don't create if exist file
						ShellApi.CreateShortcut(info.installPath, lnkName, "", info.description);
					}
				}
			}
		}
		//============================================
		internal static void prepareNewToolsList() {
			// hideNewLabels is a list of tool IDs separated by semicolons. Empty entries are
			// dropped.
			List<string> shouldHideNewLabel = new List<string>(App.CommonPrefs.hideNewLabels.Split( new char[]{';'}, StringSplitOptions.RemoveEmptyEntries ));
			// On a clean install every tool flagged new loses its label, and its ID is added to
			// the stored list so that it stays hidden after a restart. For example, a stored "A;B"
			// with new tools B and C becomes "A;B;C".
			if(isClearInstallation) {
				List<ToolInfo> newTools = _tools.Where(x=>x.showNewLabel).ToList();
				newTools.ForEach(x => x.showNewLabel = false);
				foreach(ToolInfo info in newTools) {
					if(!shouldHideNewLabel.Contains(info.toolID)) {
						shouldHideNewLabel.Add(info.toolID);
					}
				}
				App.CommonPrefs.hideNewLabels = String.Join(";", shouldHideNewLabel);
			} else {
				// Otherwise a label is cleared only when the tool ID is in the hidden list or has
				// been run before.
				foreach(ToolInfo info in _tools.Where(x=>x.showNewLabel)) {
					if(shouldHideNewLabel.Contains(info.toolID) || Agent.App.CommonPrefs.ExecutedToolsList.Contains(info.toolID)) {
						info.showNewLabel = false;
					}
				}
			}
			Agent.Views.MainView.updateNewLabel();
		}
		//================================================
		private static void CommonPrefs_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Reacts only to the executed-tools property. The flagged tools are copied under the
			// lock, and their labels are then cleared outside it.
			if(e.PropertyName == CommonPreferences.executedToolsProp.Name ) {
				List<ToolInfo> cur_tools;
				lock(_tools) {
					cur_tools = new List<ToolInfo>(_tools.Where(x=>x.showNewLabel));
				}
				if(cur_tools.Count > 0) {
					IEnumerable<string> rnTls = Agent.App.CommonPrefs.ExecutedToolsList;
					foreach(ToolInfo info in cur_tools) {
						if(rnTls.Contains(info.toolID)) {
							info.showNewLabel = false;
						}
					}
				}
			}
		}
		//================================================
		internal static void run() {
			_toolsConnector.run();
		}
		//================================================
		internal static void stop() {
			_toolsConnector.stop();
		}
		//================================================
		private static PacketBase toolsConnector_DataReceived(PacketBase data) {
			// The GetAgentInfo and IPN commands return a reply packet. Every other command is
			// handled and answered with null.
			switch(data.Command)
			{
				case Commands.Activate:
					processActivateCommand(data as ActivatePacket);
					break;
				case Commands.ChangeState:
					processStateCommand(data as ChangeStatePacket);
					break;
				case Commands.ImageData:
					processImageData(data as ImagePacket);
					break;
				case Commands.Updater:
					processUpdaterData(data as UpdaterPacket );
					break;
				case Commands.GetAgentInfo:
					return processGetInfo(data as GetAgentInfoPacket);
				case Commands.GetIpnInfo:
					return IPNSupport.processGetInfo(data as GetIpnInfoPacket);
				case Commands.UpdateIpnInfo:
					return IPNSupport.processStatusChange(data as UpdateIpnInfoPacket);
				case Commands.IpnActions:
					return IPNSupport.processIpnActions(data as IpnActionsPacket);
			}
			return null;
		}
		//================================================
		private static PacketBase processGetInfo(GetAgentInfoPacket packet) {
			// Only the Windows kind is answered. Application.Windows is read on the UI thread
			// through a blocking Invoke, and windows whose handle is still zero are skipped. If
			// the enumeration fails, an empty answer is still returned.
			if(packet.Kind == GetAgentInfoPacket.InfoKind.Windows) {
				AgentWindowsPacket answer = new AgentWindowsPacket();
				try {
					Application.Current.Dispatcher.Invoke( ()=>{
						foreach( Window wnd in Application.Current.Windows ) {
							WindowInteropHelper wndInterop = new WindowInteropHelper(wnd);
							if( IntPtr.Zero != wndInterop.Handle )
								answer.Handles.Add( wndInterop.Handle );
						}
					});
				} catch(Exception e) {
					Logging.PTLog("Failed to enumerate windows on data request: {0}", e );
				}
				return answer;
			}
			return null;
		}
		//================================================
		private static void processImageData(ImagePacket imagePacket) {
			// The packet's ToolId.toolName is matched against toolID in a snapshot of the catalog.
			// A packet for an unknown tool is ignored.
			ToolInfo tool = Tools.FirstOrDefault(x=>x.toolID == imagePacket.ToolId.toolName);
			if(null != tool) {
				Utils.execInDispatcher(()=>ToolsUtils.updateToolIcon(tool, imagePacket.Image));
			}
		}
		//================================================
		private static void processUpdaterData(UpdaterPacket updaterPacket) {
			// With an invalid license, or while a different banner is on screen, the text is only
			// stored in UpdaterInfo instead of being shown.
			if(!LicenseManager.License.IsValid() ||
				(Overlay.CurrentBanner != null && Overlay.CurrentBanner.OverlayType != OverlayPanels.UpdaterView)) {
				UpdaterInfo = updaterPacket.Text;
				return;
			}
			Utils.execInDispatcher(() => Overlay.showUpdaterBanner(updaterPacket.Text));
		}
		//================================================
		private static void processStateCommand(ChangeStatePacket changeStatePacket) {
			ToolInfo tool = Tools.FirstOrDefault(x=>x.toolID == changeStatePacket.ToolId.toolName);
			// A state equal to the current one is ignored unless the packet is Forced.
			if(null != tool && (tool.State != changeStatePacket.State || changeStatePacket.Forced))
				Utils.execInDispatcher(()=>ToolsUtils.updateToolState(tool, changeStatePacket.State, changeStatePacket.Forced));
		}
		//================================================
		private static void processActivateCommand(ActivatePacket activatepkt) {
			if (activatepkt != null) {
				//get value
				bool bActivate = activatepkt.IsActivated;
				//and try to activate window
				Utils.execInDispatcher(() => App.MainWnd?.focusAndActivate(bActivate));
			}
		}
		//================================================
		private static void addCachedImage(string key, byte[] imgData, bool replace=false) {
			// Keys are lowercased, so lookups ignore case. An existing entry is kept unless
			// replace is true, and null data is never stored.
			lock(_cachedImages) {
				key = key.ToLower();
				if(replace || !_cachedImages.ContainsKey(key)) {
					if(null != imgData) {
						_cachedImages[key] = imgData;
					}
				}
			}
		}
		//================================================
		internal static void addCachedImages(Dictionary<string, byte[]> images, bool replace=false) {
			// Applies the same rules as addCachedImage to every pair, all under one lock.
			lock(_cachedImages) {
				foreach(KeyValuePair<string, byte[]> pair in images) {
					string key = pair.Key.ToLower();
					if(replace || !_cachedImages.ContainsKey(key)) {
						if(null != pair.Value) {
							_cachedImages[key] = pair.Value;
						}
					}
				}
			}
		}
		//================================================
		internal static byte[] getCachedImage(string key) {
			lock(_cachedImages) {
				key = key.ToLower();
				byte[] data = null;
				if(_cachedImages.TryGetValue(key, out data)) {
					return data;
				}
			}
			return null;
		}
		//================================================
		internal static bool removeCachedImage(string key) {
			lock(_cachedImages) {
				return _cachedImages.Remove(key);
			}
		}
		//================================================
		internal static bool createShortcutForFile(string lnkName, string target, string args, string description) {
			try {
				//create empty file
				using(FileStream lnkStream = File.Create(lnkName)) {
					lnkStream.Close();
				}

				// The Windows shell is used through late-bound COM calls made by member name.
				Type shellObj = Type.GetTypeFromProgID("Shell.Application");
				object instance = Activator.CreateInstance(shellObj);
				string folder = Path.GetDirectoryName(lnkName);
				object ns = shellObj.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, instance, new object[]{folder} );
				object items = ns.GetType().InvokeMember("Items", System.Reflection.BindingFlags.InvokeMethod, null, ns, null );
				object item = items.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, items, new object[]{Path.GetFileName(lnkName)});
				object link = item.GetType().InvokeMember("GetLink", System.Reflection.BindingFlags.GetProperty, null, item, null );
				Type type = link.GetType();
				//set properties
				type.InvokeMember("Path", System.Reflection.BindingFlags.SetProperty, null, link, new object[]{target} );
				type.InvokeMember("Description", System.Reflection.BindingFlags.SetProperty, null, link, new object[]{description} );
				type.InvokeMember("Arguments", System.Reflection.BindingFlags.SetProperty, null, link, new object[]{args} );
				type.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, link, null );
				return true;
			} catch(Exception e) {
				Logging.PTLog("Can't create shortcut for {0} in {1}.\n{2}", target, lnkName, e);
				return false;
			}
		}
		//================================================
		internal static object readShortcutFromFile(string lnkName) {
			// Uses the same shell lookup as createShortcutForFile and returns the link object. On
			// failure it logs and returns null, which actualizeShortcuts treats as a shortcut to
			// delete.
			try {
				Type shellObj = Type.GetTypeFromProgID("Shell.Application");
				object instance = Activator.CreateInstance(shellObj);
				string folder = Path.GetDirectoryName(lnkName);
				object ns = shellObj.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, instance, new object[]{folder} );
				object items = ns.GetType().InvokeMember("Items", System.Reflection.BindingFlags.InvokeMethod, null, ns, null );
				object item = items.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, items, new object[]{Path.GetFileName(lnkName)});
				return item.GetType().InvokeMember("GetLink", System.Reflection.BindingFlags.GetProperty, null, item, null );
			} catch(Exception e) {
				Logging.PTLog("Can't read shortcut from {0}.\n{1}", lnkName, e);
			}
			return null;
		}
		//================================================
		internal static void readActualToolInfo() {
			// The set of IDs that must not show as new is built here, on the calling thread, from
			// the executed and hidden lists. The worker thread therefore never reads the
			// preferences.
			_cancelReadActualInfo = false;
			IEnumerable<string> executedTools = App.CommonPrefs.ExecutedToolsList;
			List<string> noShowNewLabelsInTools = new List<string>(App.CommonPrefs.hideNewLabels.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			List<string> notNew = new List<string>(executedTools.Union(noShowNewLabelsInTools).Distinct());

			_readActualInfoThread = new Thread( ()=>readActualToolInfoLoop(notNew) );
			_readActualInfoThread.Start();
		}
		//================================================
		internal static void stopReadActualInfo() {
			// Join blocks until the loop reaches its next cancel check, which can be as long as
			// one module read.
			if(null != _readActualInfoThread) {
				_cancelReadActualInfo = true;
				_readActualInfoThread.Join();
				_readActualInfoThread = null;
			}
		}
		//================================================
		private static void readActualToolInfoLoop(List<string> notNewList) {
			string[] modules = Directory.GetFiles(ToolInfoExtractor.InstallLocation, "*.exe");
			List<string> toCheck;
			lock(_tools) {
				// toCheck starts with every known ID. Each executable found takes its ID out, so
				// the IDs left at the end belong to tools that are gone.
				toCheck = _tools.ConvertAll(x => x.toolID);
			}

			// Extraction runs in a separate AppDomain that is unloaded in finally, even when an
			// error stops the scan.
			AppDomain ad = AppDomain.CreateDomain("asyncToolInfoExtractDomain");
			try {
				foreach(string module in modules) {
					if(_cancelReadActualInfo)
						break;
					// A null result means the executable gave no tool info and is skipped.
					ToolInfoWrap newInfo = ToolInfoExtractor.loadToolInfoWrap(module, false, ad);
					if(null != newInfo) {
						checkToolIsNew(newInfo, notNewList);
						toCheck.Remove(newInfo.toolID);
						ToolInfo oldInfo;
						lock(_tools) {
							oldInfo = _tools.FirstOrDefault(x => x.toolID == newInfo.toolID);
							if(null == oldInfo) {
								// Only tools that are not yet known are added. The UI receives the
								// old entry, or null for a new tool, together with the fresh info.
								ToolInfo actInfo = new ToolInfo(newInfo, false);
								_tools.Add(actInfo);
							}
						}
						Utils.execInDispatcher(()=>Agent.Views.MainView.updateToolInfo(oldInfo, newInfo));
					}
				}
			} catch(Exception e) {
				Logging.PTLog("Error occured while loading tool's infos from cache: {0}", e);
			} finally {
				AppDomain.Unload(ad);
			}
			// After a cancel, removal is skipped, because tools not yet scanned would look
			// missing.
			if(!_cancelReadActualInfo) {
				//remove tools that dont exist anymore
				foreach(string toolID in toCheck) {
					ToolInfo toRemove;
					lock(_tools) {
						toRemove = _tools.FirstOrDefault(x=>x.toolID == toolID);
						if(null != toRemove) {
							_tools.Remove(toRemove);
						}
					}
					if(null != toRemove) {
						// The image key is the tool ID plus the tool extension, as used in the
						// cache folder.
						removeCachedImage(toolID + toolExtension);
						Utils.execInDispatcher(()=>Agent.Views.MainView.updateToolInfo(toRemove, null));
					}
				}
				Utils.execInDispatcher(()=>App.MainWnd?.finalizeReadActualToolInfo());
			}
			// The loop clears its own reference so that IsInReadActualInfo reports false once it
			// has finished.
			_readActualInfoThread = null;
			_cancelReadActualInfo = false;
			GC.Collect();
		}
		//================================================
		private static void checkToolIsNew(ToolInfoWrap info, List<string> notNewList)	{
			// The label is cleared on a clean install or when the ID is in the list built by
			// readActualToolInfo.
			if( isClearInstallation || notNewList.Contains( info.toolID ) ) {
				info.showNewLabel = false;
			}
		}
		//================================================
		internal static void deactivateAllTools() {
			// Raises the license-expired event and then runs the DisableCamera module with its two
			// parameters. It waits up to one second, and any failure is ignored.
			Server.RaiseAllToolsLicenseExpiredEvent();

			// Uses the installPath from the catalog, or the module path from ToolsIDs when the
			// tool is not listed.
			string disableCameraPath = _tools.FirstOrDefault(x => x.toolID == "DisableCamera")?.installPath;
			if(String.IsNullOrEmpty(disableCameraPath)) {
				disableCameraPath = ToolsIDs.getModulePathById("DisableCamera");
			}
			try {
				Process process = Utils.executeProcess(disableCameraPath, new[] { Defines.DisableCameraForceEnableParam, Defines.DisableCameraDeactivationFlagParam });
				if(process != null)
					process.WaitForExit(1000);
			} catch {
			}
		}
	}
}
