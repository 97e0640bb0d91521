/*
 * Runs the main window of a video converter. Files arrive through drag-and-drop, the drop panel's
 * open-file dialog or Ctrl+V, and each one goes through loadFile. loadFile asks the
 * ConversionsManager for a ConvertEngine, checks the file, subscribes to the engine's completion,
 * failure and iTunes events, and adds a SingleConvertProgressItem to the progress panel's active
 * list. When an engine finishes or fails, its item is found by file path, moved to the
 * past-conversions list and recorded in App.Prefs.PastConversions. Those preferences are saved
 * when the window closes and rebuilt into the panel by the next window's constructor. Removal and
 * clear-all paths prune both lists and the stored entries, and switch back to the drop panel once
 * nothing is left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

using ConvertCommon;

using Microsoft.Win32;

using ToolboxCommon;
using ToolboxCommon.Controls;

using static ConvertCommon.ConvertEngine;
using System.Runtime.CompilerServices;

namespace ConvertVideo
{
	/// <summary>
	/// Logique d'interaction pour MainWindow.xaml
	/// </summary>
	public partial class MainWindow : ToolMainWindow
	{
		/// <summary>
		/// Shared list of source paths: onFileLoadToGrabber adds one for each active item, and
		/// removeConversion removes it when the user removes an active item.
		/// </summary>
		public static List<String> videosToConvert;
		/// <summary>
		/// Manager for this window's engines; its overall-progress event drives the taskbar, and
		/// its active-conversion check decides whether closing needs confirmation.
		/// </summary>
		ConversionsManager conversions = new ConversionsManager();

		public MainWindow() :  this(PanelTypes.Undefined)
		{
		}

		public MainWindow(PanelTypes type) : base(type)
		{
			InitializeComponent();
			 // Each new window replaces the static list, so paths recorded by an earlier window
			 // are dropped.
			 videosToConvert = new List<string>();
			dropPanel.dropFileCanvas.ButtonClick += OnDropPanelButtonClick;
			// Earlier conversions found in the preferences enable the Progress tab and are rebuilt
			// as items in the past list.
			if (App.Prefs.PastConversions.Count > 0)
			{
				enableTopPanelButton(PanelTypes.Progress, true);
				AddToPastConversionList();
			}
			conversions.OverallProgressChanged += Conversions_OverallProgressChanged;
		}

		/// <summary>
		/// Maps the manager state to a taskbar state: Analyzing is indeterminate, Converting is
		/// normal, Failed is error, and any other state keeps None. The progress value is passed
		/// through unchanged.
		/// </summary>
		private void Conversions_OverallProgressChanged(object sender, double progress, ConversionsManager.OverallState state)
		{
			TaskbarItemProgressState taskState = TaskbarItemProgressState.None;
			switch (state)
			{
				case ConversionsManager.OverallState.Analyzing:
					taskState = TaskbarItemProgressState.Indeterminate;
					break;

				case ConversionsManager.OverallState.Converting:
					taskState = TaskbarItemProgressState.Normal;
					break;

				case ConversionsManager.OverallState.Failed:
					taskState = TaskbarItemProgressState.Error;
					break;

				default:
					break;
			}

			// The TaskbarItemInfo is built and assigned inside the dispatcher call, and a new
			// object replaces the previous one on every event; the agent is only notified when a
			// main window exists.
			Utils.execInDispatcher(() => 
			{
				TaskbarItemInfo info = new TaskbarItemInfo() { ProgressState = taskState, ProgressValue = progress };
				if(Application.Current.MainWindow != null)
				{
					Window.GetWindow(Application.Current.MainWindow).TaskbarItemInfo = info;
					(Application.Current as App).sendProgressToAgent(progress);
				}
			});
		}

		/// <summary>
		/// The drag animation runs while the dialog is open and stops whether or not files were
		/// chosen; each selected file is loaded in turn.
		/// </summary>
		private void OnDropPanelButtonClick()
		{
			dropPanel.dropFileCanvas.startDragAnimation();
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Multiselect = true;
			if (dlg.ShowDialog() == true)
			{
				foreach (String file in dlg.FileNames)
				{
					loadFile(file);
				}
			}
			dropPanel.dropFileCanvas.stopDragAnimation();
		}

		protected override void preparePanels(ToolPanelCollection panels)
		{
			// The local variable named conversions further down is the ProgressPanel, not the
			// manager field.
			var drop = new DropPanel();
			panels.add(PanelTypes.Drop, drop, Properties.Strings.tabDropTooltip);
			panels.setPanelMaxHeight(drop, 300);

			var conversions = new ProgressPanel(App.Prefs.PastConversions.Count > 0);
			conversions.AddClearAllAction(clearAllBtn_Click);

			panels.add(PanelTypes.Progress, conversions, Properties.Strings.tabProgressTooltip);
			// The Progress tab starts disabled; the constructor or loadFile enables it once there
			// is something to show.
			enableTopPanelButton(PanelTypes.Progress, false);
			panels.add(PanelTypes.About, new AboutPanel());
			panels.add(PanelTypes.Preferences, new PrefPanel());
			// si la clef de licence n'est pas valide
			if (!ToolboxCommon.License.LicenseManager.License.IsValid())
			{
				switchTopPanel(false);
			}
		}

		/// <summary>
		/// These accessors look up the panel registered in preparePanels on every call.
		/// </summary>
		DropPanel dropPanel
		{
			get
			{
				return getPanel<DropPanel>(PanelTypes.Drop);
			}
		}

		public ProgressPanel progressPanel
		{
			get
			{
				return getPanel<ProgressPanel>(PanelTypes.Progress);
			}
		}

		public PrefPanel prefPanel
		{
			get
			{
				return getPanel<PrefPanel>(PanelTypes.Preferences);
			}
		}

		private void MainWindow_DragOver(object sender, DragEventArgs e)
		{
			// When the source only allows a Link effect, the drop is refused and the cursor is
			// hidden.
			if (e.AllowedEffects == DragDropEffects.Link)
			{
				e.Effects = DragDropEffects.None;
				Mouse.SetCursor(Cursors.None);
			}
		}

		private void MainWindow_DragEnter(object sender, DragEventArgs e)
		{
			BorderBrush = FindResource("HighlightWindowBorder") as SolidColorBrush;
			// Only file-drop data is accepted, and it is offered as a Link effect.
			if (checkDragType(e.Data))
			{
				dropPanel.dropFileCanvas.startDragAnimation();
				e.Effects = DragDropEffects.Link;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}

		private void MainWindow_DragLeave(object sender, DragEventArgs e)
		{
			BorderBrush = SystemColors.ActiveBorderBrush;
			dropPanel.dropFileCanvas.stopDragAnimation();
		}

		private void MainWindow_Drop(object sender, DragEventArgs e)
		{
			// Reuses the leave handler to restore the border and stop the animation before
			// loading.
			MainWindow_DragLeave(sender, e);
			if (checkDragType(e.Data))
			{
				// loadFile reports its own check failures and returns, so the remaining paths are
				// still loaded.
				foreach (string s in (string[])e.Data.GetData(DataFormats.FileDrop))
				{
					loadFile(s);
				}
			}
		}

		/// <summary>
		/// Wires a new active item. Each menu item and the close button carry the item itself as
		/// CommandParameter, so the shared handlers know which row was clicked.
		/// </summary>
		private void onFileLoadToGrabber(ConvertEngine cve)
		{
			SingleConvertProgressItem sci = new SingleConvertProgressItem(cve);

			sci.OnContextMenuOpened += Sci_OnContextMenuOpened;

			sci.menuRemoveFromlist.Header = ConvertCommon.Properties.Strings.cancelConversion;
			sci.menuRemoveFromlist.CommandParameter = sci;
			sci.menuRemoveFromlist.Click += onRemoveFromlistClick;

			sci.AddOnCancelAction(onCloseConversionBtnClick);
			sci.closeConversionBtn.CommandParameter = sci;

			sci.MouseDoubleClick += Sci_MouseDoubleClick;

			sci.menuRemoveAll.CommandParameter = sci;
			sci.menuRemoveAll.Click += MenuRemoveAll_Click;
			videosToConvert.Add(cve.VideoFile);
			progressPanel.spConvertingVideoItems.Children.Add(sci);
		}



		/// <summary>
		/// Sets the context menu from the list that holds the item. An active item gets cancel
		/// texts, and a past item gets remove and clear texts. The remove-all entry is shown only
		/// when that list has more than one item; for example, two active items show it and one
		/// does not. An item in neither list has it hidden.
		/// </summary>
		private void Sci_OnContextMenuOpened(object sender)
		{
			ContextMenu menu = sender as ContextMenu;
			if (menu == null)
			{
				return;
			}
			SingleConvertProgressItem item = menu.PlacementTarget as SingleConvertProgressItem;
			if (item == null)
			{
				return;
			}

			if (progressPanel.spConvertingVideoItems.Children.Contains(item))
			{
				if (progressPanel.spConvertingVideoItems.Children.Count > 1)
				{
					item.menuRemoveAll.Visibility = Visibility.Visible;
					item.menuRemoveAll.Header = ConvertCommon.Properties.Strings.cancelConversions;
				}
				else
				{
					item.menuRemoveAll.Visibility = Visibility.Collapsed;
				}

				item.menuRemoveFromlist.Header = ConvertCommon.Properties.Strings.cancelConversion;
				return;
			}

			// past events
			if (progressPanel.spPastConversions.Children.Contains(item))
			{
				if (progressPanel.spPastConversions.Children.Count > 1)
				{
					item.menuRemoveAll.Visibility = Visibility.Visible;
					item.menuRemoveAll.Header = ToolboxCommon.Properties.Strings.clearAll;
				}
				else
				{
					item.menuRemoveAll.Visibility = Visibility.Collapsed;
				}

				item.menuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
				return;
			}

			item.menuRemoveAll.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Dispatches remove-all by the list that holds the clicked item: active items cancel all
		/// conversions, and past items clear the history.
		/// </summary>
		private void MenuRemoveAll_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;

			if (mi == null)
			{
				return;
			}

			SingleConvertProgressItem sci = (SingleConvertProgressItem)mi.CommandParameter;
			//check if it's a conversion
			if (progressPanel.spConvertingVideoItems.Children.Contains(sci))
			{
				CancelAllAction(sender, e);
				return;
			}

			clearAll(sender, e);
		}

		/// <summary>
		/// Cancels every engine in the manager and empties the active list; the drop panel returns
		/// only if no past items remain either.
		/// </summary>
		public void CancelAllAction(object sender, RoutedEventArgs e)
		{
			conversions.cancelAll();
			progressPanel.spConvertingVideoItems.Children.Clear();
			if (progressPanel.spPastConversions.Children.Count == 0)
			{
				EnableDropPanelAndDisableProgress();
			}
		}

		private void EnableDropPanelAndDisableProgress()
		{
			enableTopPanelButton(PanelTypes.Progress, false);

			showPanel(PanelTypes.Drop);
		}

		private void onRemoveFromlistClick(object sender, RoutedEventArgs e)
		{
			MenuItem btn = sender as MenuItem;
			if (btn != null)
			{
				removeConversion(btn.CommandParameter as SingleConvertProgressItem);
			}
		}

		/// <summary>
		/// Loads one file. An optional container name overrides the preferred output container. A
		/// null engine from AddGrabber is logged as Failed and answered with a beep. The file is
		/// then rejected when it is empty (CorruptedVideo) or has an unlisted extension
		/// (UnknownFormat), and any exception is logged as ErrorUnknown. Only a file that passes
		/// gets the Progress tab, the event handlers and a progress item.
		/// </summary>
		public void loadFile(string fileName, string container = null)
		{
			VideoQuality quality = App.Prefs.Quality;
			KnownFolders folder = App.Prefs.Location;
			VideoOutputContainer targetContainer = 0;
			if (container != null)
			{
				targetContainer = (VideoOutputContainer)ConvertEngine.GetOutputContainer(container);
			}
			else
			{
				targetContainer = App.Prefs.Container;
			}

			ConvertEngine cve = conversions.AddGrabber(fileName, (int)targetContainer, true);

			if (cve == null)
			{
				CEP.log(CEP.ACTION_STOP,
					null, new CEPDictionary() { { "Status", "Failed" } }
					);
				System.Media.SystemSounds.Beep.Play();
				return;
			}


			try
			{
				CEP.log(CEP.ACTION_START,
					new CEPDictionary() { { "VideoQuality", quality.ToString() } }
					);

				FileInfo fi = new FileInfo(fileName);
				if (fi.Length == 0)
				{
					CEP.log(CEP.ACTION_STOP,
						null, new CEPDictionary() { { "Status", "CorruptedVideo" } }
						);
					MsgBox.showModal(String.Format(ConvertCommon.Properties.Strings.errCorruptedVideo, fileName),
						Properties.Strings.toolName,
						MsgBoxButton.OK,
						MsgBoxImage.Error);
					return;
				}

				// The extension keeps its leading dot and is lowercased before the lookup, so
				// ".MP4" and ".mp4" are treated alike.
				if (!(ConvertCommon.ConvertEngine.VIDEO_AUDIO_FORMATS.Contains(fi.Extension.ToLower())))
				{
					CEP.log(CEP.ACTION_STOP,
						null, new CEPDictionary() { { "Status", "UnknownFormat" } }
						);
					MsgBox.showModal(String.Format(ConvertCommon.Properties.Strings.errConvertFormatTitle, fileName),
						Properties.Strings.toolName,
						MsgBoxButton.OK,
						MsgBoxImage.Error);
					return;
				}
			}
			catch (Exception exception)
			{
				CEP.log(CEP.ACTION_STOP,
					 null, new CEPDictionary() { { "Status", "ErrorUnknown" } }
					 );
				Logging.PTLogExt(String.Format(ConvertCommon.Properties.Strings.errConvertFormatTitle, fileName), exception.Message);
				return;
			}

			enableTopPanelButton(PanelTypes.Progress, true);
			showPanel(PanelTypes.Progress);
			cve.OnConversionFailed += Grabber_OnConversionFailed;
			cve.OnConversionCompleted += Grabber_OnConversionCompleted;
			cve.OnVideoAddedToITunes += Grabber_OnVideoAddedToITunes;

			onFileLoadToGrabber(cve);
		}

		/// <summary>
		/// Unlike the failure and completion handlers, this one runs without going through
		/// execInDispatcher. A cancelled engine is ignored, and the item is moved before it is told
		/// about iTunes.
		/// </summary>
		private void Grabber_OnVideoAddedToITunes(object sender)
		{
			ConvertEngine grabber = sender as ConvertEngine;
			if (grabber._state == ConversionState.Cancelled)
			{
				return;
			}
			
			CEP.log(CEP.ACTION_STOP,
						 null, null
						 );

			SingleConvertProgressItem item = FindItemByGrabber(grabber, progressPanel.spConvertingVideoItems.Children);

			if (item == null)
			{
				return;
			}
			MoveToCompleted(item, grabber);
			item.Cve_OnVideoAddedToITunes();
		}

		/// <summary>
		/// The cancelled check happens before dispatching, and the item is then moved to the past
		/// list with no further notification.
		/// </summary>
		private void Grabber_OnConversionFailed(object sender, ConversionState state)
		{
			ConvertEngine grabber = sender as ConvertEngine;
			if (grabber._state == ConversionState.Cancelled)
			{
				return;
			}

			Utils.execInDispatcher(delegate ()
			{
				CEP.log(CEP.ACTION_STOP,
						 null, null
						 );
				//get the item
				SingleConvertProgressItem item = FindItemByGrabber(grabber, progressPanel.spConvertingVideoItems.Children);

				if (item == null)
				{
					return;
				}
				MoveToCompleted(item, grabber);
				return;
			});
		}

		/// <summary>
		/// When the output location is iTunes, the file is handed to iTunes even if no matching
		/// item is found. The item is notified before being moved, so its state is updated when
		/// MoveToCompleted copies it into the preferences.
		/// </summary>
		private void Grabber_OnConversionCompleted(object sender)
		{
			Utils.execInDispatcher(delegate ()
			{
				ConvertEngine grabber = sender as ConvertEngine;
				if(grabber._state == ConversionState.Cancelled)
				{
					return;
				}

				CEP.log(CEP.ACTION_STOP,
						 null, null
						 );

				SingleConvertProgressItem item = FindItemByGrabber(grabber, progressPanel.spConvertingVideoItems.Children);

				if (App.Prefs.Location == KnownFolders.ITunes)
				{
					ConvertCommon.iTunes.Instance.addFileToiTunes(grabber);
				}

				if (item == null)
				{
					return;
				}
				item.Cve_OnConversionCompleted(sender);
				MoveToCompleted(item, grabber);
				return;
			});
		}

		/// <summary>
		/// Matches by source path and returns the first hit, so two active items for the same file
		/// resolve to the earlier one; each child is cast to SingleConvertProgressItem.
		/// </summary>
		private SingleConvertProgressItem FindItemByGrabber(ConvertEngine grabber, UIElementCollection collection)
		{
			foreach (SingleConvertProgressItem item in collection)
			{
				if (item.FilePath == grabber.VideoFile)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// The display name is the destination file name, so a DestVideoPath of C:\out\clip.mp4
		/// becomes "clip.mp4". It is set before the registry entry is made, so the stored entry
		/// carries it. Invalid items show their status text as tooltip instead.
		/// </summary>
		public void MoveToCompleted(SingleConvertProgressItem itemToMove, ConvertEngine grabber)
		{
			string videoName = new FileInfo(grabber.DestVideoPath).Name;

			if (itemToMove != null)
			{

				itemToMove.VideoName = videoName;
				RemoveFromCurrentDownloads(itemToMove);
				itemToMove.ToolTip = itemToMove.IsInvalid ? itemToMove.PercentValue : videoName;

				progressPanel.AddToCompletedConversion(itemToMove);
				AddConvertedFileToRegistry(itemToMove);
			}
		}

		public void RemoveFromCurrentDownloads(SingleConvertProgressItem sdi)
		{
			// The past-conversions header is shown because an item is about to land in that list.
			progressPanel.pastConversionsHeader.Visibility = Visibility.Visible;
			progressPanel.spConvertingVideoItems.Children.Remove(sdi);
		}

		private void AddConvertedFileToRegistry(SingleConvertProgressItem sdi)
		{
			ConversionFile cf = getDownloadFile(sdi);
			App.Prefs.PastConversions.Add(cf);
		}

		private void RemoveConvertedFileFromRegistry(SingleConvertProgressItem sdi)
		{
			App.Prefs.PastConversions.RemoveAll(x => x.VideoPath == sdi.FilePath);
		}

		/// <summary>
		/// Rebuilds a stored conversion as a past item. Its remove-all entry goes straight to
		/// clearAllBtn_Click, since it can only sit in the past list.
		/// </summary>
		private void onFileLoadFromRegistry(ConversionFile file)
		{

			SingleConvertProgressItem sci = new SingleConvertProgressItem(file);
			sci.OnContextMenuOpened += Sci_OnContextMenuOpened;

			if (sci != null)
			{
				sci.IsInvalid = file.IsInvalid;
				sci.PercentValue = file.ConvertStatus;

				sci.AddOnCancelAction(onCloseConversionBtnClick);
				sci.closeConversionBtn.CommandParameter = sci;

				sci.MouseDoubleClick += Sci_MouseDoubleClick;

				sci.menuRemoveFromlist.CommandParameter = sci;
				sci.menuRemoveFromlist.Click += onRemoveFromlistClick;
				sci.menuRemoveAll.Click += clearAllBtn_Click;


				progressPanel.spPastConversions.Children.Add(sci);
			}
		}

		/// <summary>
		/// Add downloads from registry
		/// </summary>
		public void AddToPastConversionList()
		{
			List<ConversionFile> cFiles = App.Prefs.PastConversions;
			// Walks the list from the end, so later entries are added to the panel first; for
			// example, [A, B, C] appears as C, B, A. A missing file marks the stored entry
			// invalid, and that flag is saved with the preferences.
			for (int i = cFiles.Count - 1; i >= 0; i--)
			{
				ConversionFile df = cFiles[i];
				if (File.Exists(df.VideoPath) == false)
				{
					df.IsInvalid = true;
				}
				onFileLoadFromRegistry(df);
			}
		}

		/// <summary>
		/// Takes a snapshot of the item's name, path and status to store in the preferences.
		/// </summary>
		private ConversionFile getDownloadFile(SingleConvertProgressItem sdi)
		{
			return new ConversionFile()
			{
				VideoName = sdi.VideoName,
				VideoPath = sdi.FilePath,
				ConvertStatus = sdi.PercentValue
			};
		}

		/// <summary>
		/// Removes an item from whichever list holds it. An active item is logged as Cancelled and
		/// its path dropped, and a past item also loses every stored entry with the same path. An
		/// item with an engine has it cancelled. When both lists end up empty the Progress tab is
		/// disabled and the drop panel shown, and the agent always receives the panel's new total
		/// progress.
		/// </summary>
		private void removeConversion(SingleConvertProgressItem scp)
		{
			ProgressPanel progressPanel = getPanel<ProgressPanel>(PanelTypes.Progress);
			ConversionsManager conversions = new ConversionsManager();

			if (progressPanel.spConvertingVideoItems.Children.Contains(scp))
			{
				CEP.log(CEP.ACTION_STOP,
						 null, new CEPDictionary() { { "Status", "Cancelled" } }
						 );
				videosToConvert.Remove(scp.FilePath);
				progressPanel.spConvertingVideoItems.Children.Remove(scp);
			}

			if (progressPanel.spPastConversions.Children.Contains(scp))
			{
				progressPanel.spPastConversions.Children.Remove(scp);
				App.Prefs.PastConversions.RemoveAll(x => x.VideoPath == scp.FilePath);
			}

			if (scp.cve != null)
			{
				conversions.RemoveGrabber(scp.cve);
				scp.cve.Cancel();
			}

			if (progressPanel.spPastConversions.Children.Count == 0)
			{
				progressPanel.pastConversionsHeader.Visibility = Visibility.Collapsed;
				if (progressPanel.spConvertingVideoItems.Children.Count == 0)
				{
					enableTopPanelButton(PanelTypes.Progress, false);

					showPanel(PanelTypes.Drop);
				}
			}
			(App.Current as App).sendProgressToAgent(progressPanel.TotalProgress());
		}

		private void onCloseConversionBtnClick(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn != null)
			{
				removeConversion(btn.CommandParameter as SingleConvertProgressItem);
			}
		}

		/// <summary>
		/// Opens the file through the shell only if it still exists and Windows reports an AppID or
		/// command association for its extension; otherwise the double-click does nothing.
		/// </summary>
		private void Sci_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			SingleConvertProgressItem sci = (SingleConvertProgressItem)sender;
			if (!File.Exists(sci.FilePath))
			{
				return;
			}
			String ext = Path.GetExtension(sci.FilePath);
			if (String.IsNullOrEmpty(Win32Api.AssocQueryString(Win32Api.AssocStr.AppID, ext)) &&
				String.IsNullOrEmpty(Win32Api.AssocQueryString(Win32Api.AssocStr.Command, ext)))
			{
				return;
			}

			Process prc = new Process();
			prc.StartInfo.FileName = sci.FilePath;
			prc.StartInfo.UseShellExecute = true;
			prc.Start();
		}

		private void MainWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// Either Control key together with V triggers a paste.
			if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
			{
				if (e.Key == Key.V)
				{
					DoPaste();
				}
			}
		}

		public void DoPaste()
		{
			dropPanel.dropFileCanvas.startDragAnimation();

			// A null result means the clipboard holds no file list; the animation is stopped on
			// both paths.
			string[] clipboardData = (string[]) Clipboard.GetData(DataFormats.FileDrop);

			if (clipboardData == null)
			{
				dropPanel.dropFileCanvas.stopDragAnimation();
				return;
			}

			foreach (string s in clipboardData)
			{
				loadFile(s);
			}
			dropPanel.dropFileCanvas.stopDragAnimation();
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			// With conversions running, a DefaultAction answer cancels them and lets the window
			// close, and any other answer sets e.Cancel to keep it open.
			if (conversions.hasActiveConversion())
			{
				if (MsgBox.showModal(StringSubsitution.ReplaceParams(ConvertCommon.Properties.Strings.quitWarningLong),
					ConvertCommon.Properties.Strings.quitWarningShort, MsgBoxButton.YesNo, MsgBoxImage.Warning) == MsgBoxResult.DefaultAction)
				{
					conversions.cancelAll();
				}
				else
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Cancels running conversions without asking, then closes.
		/// </summary>
		public void ForceClose()
		{
			if (conversions != null && conversions.hasActiveConversion())
			{
				conversions.cancelAll();
			}
			Close();
		}

		private bool checkDragType(IDataObject data)
		{
			if (!data.GetDataPresent(DataFormats.FileDrop))
			{
				return false;
			}
			return true;
		}

		private void MainWindow_Closed(object sender, EventArgs e)
		{
			// Saving here persists the past-conversions list rebuilt by the next window.
			App.Prefs.SaveAll();
		}

		private void clearAllBtn_Click(object sender, RoutedEventArgs e)
		{
			clearAll(sender, e);
		}

		/// <summary>
		/// The panel clears its own lists; the drop panel returns only when no active conversions
		/// remain.
		/// </summary>
		public void clearAll(object sender, RoutedEventArgs e)
		{
			ProgressPanel panel = getPanel<ProgressPanel>(PanelTypes.Progress);
			panel.ClearAllAction(sender, e);
			if (panel.spConvertingVideoItems.Children.Count == 0)
			{
				EnableDropPanelAndDisableProgress();
			}
		}

		/// <summary>
		/// Null-safe form of the manager check, readable from elsewhere in the assembly.
		/// </summary>
		internal bool hasActiveConversions
		{
			get
			{
				return conversions != null && conversions.hasActiveConversion();
			}
		}
	}
}
