/*
 * Runs the downloader's main window, which hosts the drop, progress, playlist, about and
 * preferences panels. On construction it shows saved past downloads and hands saved pending
 * downloads to PendingDLScheduler, whose load events rebuild grabbers and rows for single videos
 * and playlists. New downloads come from Ctrl+V, a drag-and-drop or the drop-canvas button; each
 * becomes a SingleDownloadItem inserted at the top of the progress stack. On close, unfinished
 * grabbers in App.downloads are written back to App.Prefs.PendingDownloads and PendingPlaylists.
 * Panel switches resize the window, and the progress and playlist panels share one stored window
 * size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DownloaderCommon;
using DownloadVideo.Properties;
using ToolboxCommon;
using ToolboxCommon.Controls;
using LicenseManager = ToolboxCommon.License.LicenseManager;

namespace DownloadVideo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : ToolMainWindow
	{
		/// <summary>
		/// Id of the playlist panel, registered in preparePanels; the code compares it with
		/// PanelTypes values cast to int.
		/// </summary>
		internal static readonly int PLAYLIST_PANEL = 5;
		/// <summary>
		/// Guards against running the Closing handler twice; it is reset when the user declines to
		/// quit, so a later close prompts again.
		/// </summary>
		private bool _isClosing;
		private ToolPanel _progressPanel;
		private ToolPanel _playlistPanel;
		private PlaylistPanel _playlist;
		/// <summary>
		/// Id of the panel left on the last switch, recorded in beforeSwitchAnimation and used by
		/// switchToPreviousPanel.
		/// </summary>
		private int _prevPanel;

		#region init & deinit
		/// <summary>
		/// Any exception is swallowed so the constructor still finishes and the window opens
		/// without resumed downloads.
		/// </summary>
		public void LoadPendingInstances()
		{
			try
			{
				//prepare download items properties

				PendingDLScheduler.instance.DownloadLoaded += PendingDLScheduler_DownloadLoaded;
				// Both handlers are attached before start() so events raised once the scheduler
				// runs reach this window.
				PendingDLScheduler.instance.PlaylistLoaded += PendingDLScheduler_PlaylistLoaded;
				// The saved pending list from preferences seeds the scheduler's queue.
				PendingDLScheduler.instance.PendingDownloads.AddRange(App.Prefs.PendingDownloads);
				PendingDLScheduler.instance.start();
			}
			catch { }
		}
		private void PendingDLScheduler_DownloadLoaded(DownloadFile pendingFile)
		{
			// Runs on whatever thread the scheduler raises the event on.
			ShowPendingDownload(pendingFile);

		}
		private void PendingDLScheduler_PlaylistLoaded(List<DownloadFile> pendingDownloadsForPlaylist)
		{
			// Each playlist gets its own thread; ShowPendingPlaylist sends its UI work through
			// App.execInDispatcher.
			new Thread(() => ShowPendingPlaylist(pendingDownloadsForPlaylist)).Start();
		}
		/// <summary>
		/// Has two paths: if a grabber with the same ID already exists, its row is refreshed and
		/// restarted, or the entry is re-queued; otherwise a grabber and row are rebuilt from the
		/// saved DownloadFile.
		/// </summary>
		internal void ShowPendingDownload(DownloadFile dlFile)
		{
			bool alreadyLoaded = false;
			var grabber = App.downloads.Grabbers.FirstOrDefault(x => x.ID == dlFile.ID);
			Exception ex = null;
			if (grabber != null)
			{
				// Set as soon as a grabber matches, so no new row is created even when no row in
				// SpDownloads has this ID.
				alreadyLoaded = true;

				foreach (var e in App.MainWnd.progressPanel.SpDownloads.Children)
				{
					SingleDownloadItem sdiItem = e as SingleDownloadItem;
					if (sdiItem.ID == dlFile.ID)
					{
						// getMediaInfo runs only for a Pending grabber; if it does not report
						// Analyzed, the entry goes back to the scheduler and nothing restarts.
						if (sdiItem.Grabber.State == DownloadState.Pending && sdiItem.Grabber.getMediaInfo(out ex, FormatOutput.Original) != DownloadState.Analyzed)
						{
							// The re-queued entry is built from the grabber's current info, not
							// from the dlFile that was passed in.
							PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(grabber.Info, grabber.Info.targetPath));
							break;
						}
						alreadyLoaded = true;
						SingleDownloadItem sdi = sdiItem;
						// Applies the saved progress; if that marks the row invalid, the saved
						// entry is dropped from preferences and the download is not restarted.
						sdi.updateDownloadProgress(dlFile);
						if (sdi.IsInvalid)
						{
							App.Prefs.PendingDownloads.Remove(dlFile);
							return;
						}

						sdi.updateItemThumnail();

						// The running grabber is cancelled, then started again with the current
						// quality, conversion options and default path.
						sdi.Grabber.Cancel();
						sdi.Grabber.start(App.getDefaultDownloadPath(), App.Prefs.Quality, App.Prefs.ConvertOptions, FormatOutput.Original, false);

						break;
					}
				}
			}
			if (!alreadyLoaded)//this is continuing a previous session
			{
				// partialFile and targetPath both take the saved TargetPath, and the saved video
				// and audio byte positions are carried over.
				MediaInfo info = new MediaInfo()
				{
					ID = dlFile.ID,
					IsPartial = true,
					url = dlFile.DownloadURL,
					currentPosition = dlFile.CurrentVideoPosition,
					audioCurrentPosition = dlFile.CurrentAudioPosition,
					partialFile = dlFile.TargetPath,
					audioPartialFile = dlFile.AudioPath,
					targetPath = dlFile.TargetPath,
				};
				grabber = App.downloads.addGrabber(info, App.downloads.DownloadSubtitles,FormatOutput.Original);
				// The saved state is copied; AnalyzingFailed skips the progress update below.
				grabber.State = dlFile.State;
				grabber.prepareThumbnail();
				// Incomplete-download events are forwarded to the progress panel.
				grabber.OnInCompleteDownload += Grabber_OnInCompleteDownload;
				grabber.Info.title = dlFile.VideoName;

				SingleDownloadItem sdi = new SingleDownloadItem(grabber);
				if (grabber.State != DownloadState.AnalyzingFailed)
				{
					sdi.updateDownloadProgress(dlFile);
				}
				if (sdi.IsInvalid)
				{
					App.Prefs.PendingDownloads.Remove(dlFile);
					return;
				}

				sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
				sdi.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
				sdi.ContextMenuOpened += Sdi_ContextMenuOpened;
				// Inserts the row at the top, enables the progress tab and shows it before the
				// grabber starts.
				prepareDownloadItem(sdi);
				sdi.Grabber.start(App.getDefaultDownloadPath(), App.Prefs.Quality, App.Prefs.ConvertOptions, FormatOutput.Original, false);
				sdi.updateItemInfo();
			}
		}
		/// <summary>
		/// Runs on a worker thread. Every entry in the list belongs to one playlist, so the ID is
		/// read from the first entry's ParentID.
		/// </summary>
		private void ShowPendingPlaylist(List<DownloadFile> pendingDownloadsForPlaylist)
		{
			// An empty list has no ParentID to read, so nothing is done.
			if (pendingDownloadsForPlaylist.Count == 0)
				return;

			bool alreadyLoaded = false;
			var playlistID = pendingDownloadsForPlaylist[0].ParentID;
			var grabbers = App.downloads.Grabbers.ToList();
			var grabber = App.downloads.Grabbers.FirstOrDefault(x => x.ID == playlistID);
			Exception ex = null;
			if (grabber != null)
			{
				foreach (var p in pendingDownloadsForPlaylist)
				{
					// Children are matched by ID within the existing playlist; saved entries with
					// no match are ignored.
					MediaInfo childInfo = grabber.Info.items.FirstOrDefault(x => x.ID == p.ID);
					if (childInfo != null)
					{
						// Same rule as for single downloads: a pending child whose media info is
						// not Analyzed is re-queued instead of restarted.
						if (childInfo.grabber.State == DownloadState.Pending && childInfo.grabber.getMediaInfo(out ex, FormatOutput.Original) != DownloadState.Analyzed)
						{
							PendingDLScheduler.instance.PendingDownloads.Add(Helpers.getDownloadFile(childInfo, childInfo.targetPath));
						}
						else
						{
							childInfo.grabber.Cancel();

							// The restart is sent to the dispatcher because this method runs off
							// the UI thread.
							App.execInDispatcher(() => childInfo.grabber.start(App.getDefaultDownloadPath(), App.Prefs.Quality, App.Prefs.ConvertOptions, FormatOutput.Original, false));
						}
					}
				}
				// Set whenever the playlist grabber exists, whether or not any child matched.
				alreadyLoaded = true;
			}

			if (!alreadyLoaded)//this is continuing a previous session
			{
				// The whole rebuild runs on the dispatcher because it creates UI rows.
				App.execInDispatcher(delegate
				{
					// With no saved playlists, or none with this ID, the pending children are not
					// shown at all.
					if (App.Prefs.PendingPlaylists == null) return;
					var playlist = App.Prefs.PendingPlaylists.FirstOrDefault(x => x.PlaylistID == playlistID);
					if (playlist == null)
						return;

					// isParsed and finishedCount are restored so the playlist is rebuilt from the
					// saved children.
					MediaInfo info = new MediaInfo()
					{
						ID = playlist.PlaylistID,
						title = playlist.PlaylistName,
						IsPartial = true,
						url = playlist.PlaylistUrl,
						fullSize = playlist.TotalSize,
						targetPath = playlist.TargetPath,
						items = new List<MediaInfo>(),
						isParsed = true,
						finishedCount = playlist.FinishedCount
					};

					// Each saved child gets a MediaInfo linked to the playlist, and analizedCount
					// is incremented once per child.
					pendingDownloadsForPlaylist.ForEach(x =>
					{
						MediaInfo childInfo = new MediaInfo()
						{
							IsPartial = true,
							parent = info,
							url = x.DownloadURL,
							ID = x.ID,
							currentPosition = x.CurrentVideoPosition,
							audioCurrentPosition = x.CurrentAudioPosition,
							audioPartialFile = x.AudioPath,
							partialFile = x.TargetPath,
						};
						info.items.Add(childInfo);
						info.analizedCount++;

						var _grabber = App.downloads.addGrabber(childInfo, App.downloads.DownloadSubtitles, FormatOutput.Original);
						_grabber.State = x.State;
						// A finished child is only logged; it still gets a grabber like the
						// others.
						if (_grabber.State == DownloadState.Finished)
						{

							Logging.PTLogExt("Video {0} is already finished..........", childInfo.ID);

						}
						// Received bytes are the sum of both saved positions, e.g. video 4,000,000
						// plus audio 500,000 gives 4,500,000 out of the saved FileSize.
						_grabber.BytesReceived = x.CurrentAudioPosition + x.CurrentVideoPosition;
						_grabber.TotalBytes = x.FileSize;
						_grabber.OnInCompleteDownload += Grabber_OnInCompleteDownload;
						_grabber.ItemPropertiesUpdated += ChildGrabber_ItemPropertiesUpdated;

						// Links the child info back to its grabber, which the playlist checks and
						// ExtractUnfinishedDownloadsAndSaveForLater read.
						childInfo.grabber = _grabber;

					});

					// The playlist grabber is created after its children so its items list is
					// already filled; its received bytes come from the saved CurrentSize.
					grabber = App.downloads.addGrabber(info, App.downloads.DownloadSubtitles, FormatOutput.Original);
					grabber.BytesReceived = playlist.CurrentSize;
					grabber.OnInCompleteDownload += Grabber_OnInCompleteDownload;
					grabber.ItemPropertiesUpdated += Grabber_ItemPropertiesUpdated;

					SingleDownloadItem sdi = new SingleDownloadItem(grabber);
					// A playlist has no single DownloadFile, so null is passed.
					sdi.updateDownloadProgress(null);

					sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
					sdi.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
					sdi.ContextMenuOpened += Sdi_ContextMenuOpened;
					prepareDownloadItem(sdi);
					sdi.Grabber.start(App.getDefaultDownloadPath(), App.Prefs.Quality, App.Prefs.ConvertOptions, FormatOutput.Original, false);
				});

			}
		}

		private void Grabber_OnInCompleteDownload(MediaInfo info)
		{
			App.MainWnd.progressPanel.Grabber_OnInCompleteDownload(info);
		}

		/// <summary>
		/// Marshals the playlist info refresh to the UI thread; a null item is ignored.
		/// </summary>
		private void Grabber_ItemPropertiesUpdated(IDisplayItem uiItem)
		{
			App.execInDispatcher(() =>
			{
				uiItem?.updatePlayListInfo();
			});
		}
		/// <summary>
		/// Same as the playlist handler, but attached to child grabbers.
		/// </summary>
		private void ChildGrabber_ItemPropertiesUpdated(IDisplayItem uiItem)
		{
			App.execInDispatcher(() =>
			{
				uiItem?.updatePlayListInfo();
			});
		}

		/// <summary>
		/// Both pending lists are cleared and rebuilt from the live grabbers, so repeated calls do
		/// not pile up entries. Playlists come first so their children can carry the playlist ID,
		/// then top-level single downloads, and the result is saved.
		/// </summary>
		private void ExtractUnfinishedDownloadsAndSaveForLater()
		{
			App.Prefs.PendingDownloads.Clear();
			App.Prefs.PendingPlaylists.Clear();
			var playlists = App.downloads.Grabbers.Where(x => x.Info.isPlaylist).ToList();
			foreach (var p in playlists)
			{
				string playlistID = AddPendingPlaylist(p);
				if (playlistID != null)
				{
					// Children are added only when the playlist itself was accepted.
					p.Info.items.ForEach(y => AddPendingDownload(y.grabber, playlistID));
				}
			}
			// parent == null leaves out playlist children, which were handled above.
			var nonPlaylits = App.downloads.Grabbers.Where(x => x.Info.parent == null && !x.Info.isPlaylist).ToList();
			nonPlaylits.ForEach(x => AddPendingDownload(x));

			App.Prefs.SavePendingDownloads();
		}

		public static void AddPendingDownload(MediaGrabber grabber, string playlistID = null)
		{
			// Skips a complete download: 1000 of 1000 bytes is skipped, but 0 of 0 (not started)
			// is kept.
			if (grabber.BytesReceived == grabber.TotalBytes && grabber.BytesReceived != 0)
				return;
			SingleDownloadItem sdi = getCurrentSDIElement(grabber);

			// A standalone download is saved only if it has a row in SpDownloads; a playlist child
			// needs no row.
			if (playlistID == null && sdi == null)
				return;

			DownloadFile dlFile = new DownloadFile();
			dlFile.ID = grabber.ID;
			dlFile.PlaylistUrl = grabber.Info.parent == null ? null : grabber.Info.parent.url;
			dlFile.IsPartial = true;
			dlFile.ParentID = playlistID;
			dlFile.TargetPath = grabber.Info.partialFile;
			dlFile.AudioPath = grabber.Info.audioPartialFile;
			dlFile.DownloadURL = grabber.Url;
			dlFile.CurrentVideoPosition = grabber.Info.currentPosition;
			dlFile.CurrentAudioPosition = grabber.Info.audioCurrentPosition;
			// Any state other than Finished or AnalyzingFailed is stored as Pending.
			dlFile.State = grabber.State != DownloadState.Finished && grabber.State != DownloadState.AnalyzingFailed ? DownloadState.Pending : grabber.State;
			dlFile.FileSize = grabber.TotalBytes;
			dlFile.IsInvalid = false;
			// sdi is not null here when playlistID is null, because of the check above; children
			// take the grabber's target file name instead.
			dlFile.VideoName = playlistID == null ? sdi.VideoFileName : grabber.targetFileName;
			App.Prefs.PendingDownloads.Add(dlFile);
		}
		/// <summary>
		/// Returns the ID used as ParentID for the children, or null when the playlist is already
		/// saved or has no row.
		/// </summary>
		public static string AddPendingPlaylist(MediaGrabber grabber)
		{
			if (App.Prefs.PendingPlaylists.Any(x => x.PlaylistID == grabber.ID))
				return null;
			var sdi = getCurrentSDIElement(grabber);
			if (sdi == null)//this is a playlist for a video
				return null;

			Playlist playlist = new Playlist();
			playlist.PlaylistID = grabber.ID;
			playlist.ChildCount = grabber.Info.items.Count;
			playlist.PlaylistName = grabber.Info.title;
			playlist.PlaylistUrl = grabber.Url;
			playlist.TotalSize = grabber.TotalBytes;
			playlist.CurrentSize = grabber.BytesReceived;
			playlist.IsPartial = true;
			playlist.TargetPath = grabber.targetPath;
			playlist.FinishedCount = grabber.Info.finishedCount;
			App.Prefs.PendingPlaylists.Add(playlist);
			return playlist.PlaylistID;
		}
		#endregion
		/// <summary>
		/// Set by showPlaylist; while true, drag-and-drop is refused and the flag is passed to
		/// doPaste.
		/// </summary>
		internal bool OnPlaylist { get; private set; }
		/// <summary>
		/// Undefined makes the constructor switch to the drop panel when both stacks are empty.
		/// </summary>
		public MainWindow() : this(PanelTypes.Undefined)
		{
		}
		/// <summary>
		/// Used as the height of the drop and preferences panels and as the minimum height of the
		/// resizable panels.
		/// </summary>
		double _defaultHeight = 468;
		public MainWindow(PanelTypes panel) : base(panel)
		{
			InitializeComponent();
			try
			{
				// Invalid past entries are removed before any row is built.
				var invalidDownloads = App.Prefs.PastDownloads.Where(x => x.IsInvalid).ToList();
				App.Prefs.PastDownloads = App.Prefs.PastDownloads.Except(invalidDownloads).ToList();//cleanup invalids

				// Runs from last to first; ShowPastDownload appends rows, so the last saved entry
				// ends up at the top. It may also remove the current entry, and going backwards
				// keeps the indices of unvisited entries valid.
				for (int i = App.Prefs.PastDownloads.Count - 1; i >= 0; i--)
				{
					ShowPastDownload(App.Prefs.PastDownloads[i]);
				}

				//load pending downloads in new instances

				LoadPendingInstances();

				// Pending downloads may already have added rows by this point, so the check sees
				// them.
				if (panel == PanelTypes.Undefined)
					hideIfEmpty();
			}
			catch
			{
			}
		}

		protected override void preparePanels(ToolboxCommon.ToolPanelCollection panels)
		{
			//add main panel
			MainPanel mainPanel = new MainPanel();
			mainPanel.dropFileCanvas.ButtonClick += onDropFileCanvasButtonClick;
			panels.add(PanelTypes.Drop, mainPanel, Strings.tabDropTooltip);
			// Caps the drop panel's height at 300.
			panels.setPanelMaxHeight(mainPanel, 300);


			//add progress panel
			ProgressPanel progressPanel = new ProgressPanel(App.Prefs.PastDownloads.Count != 0);
			progressPanel.RemoveItemFromProgress += ProgressPanel_RemoveItemFromProgress;
			progressPanel.DownloadFinished += ProgressPanel_DownloadFinished;
			progressPanel.AddDownloadToRegistry += ProgressPanel_AddDownloadToRegistry;
			progressPanel.DownloadsCleared += ProgressPanel_DownloadsCleared;
			progressPanel.PlaylistCancelled += ProgressPanel_PlaylistCancelled;
			progressPanel.OnPanelSwitchedToDrop += ProgressPanel_OnPanelSwitchedToDrop;
			progressPanel.addClearAllAction(clearAllBtn_Click);

			PrefPanel prefPanel = new PrefPanel();
			prefPanel.SubtitlesPropChanged += PrefPanel_SubtitlesPropChanged;
			// The preferences panel is created here but registered after the about panel.
			_progressPanel = panels.add(PanelTypes.Progress, progressPanel, Strings.tabProgressTooltip);

			//add playlist panel
			_playlist = new PlaylistPanel();
			_playlist.DLStateChanged += _playlist_DLStateChanged;
			_playlist.ItemCheckedChanged += _playlist_ItemCheckedChanged;
			_playlist.OnItemRemoved += _playlist_OnItemRemoved;
			_playlist.PlaylistCancelled += _playlist_PlaylistCancelled;
			_playlist.SwitchToPreviousPanel += _playlist_SwitchToPreviousPanel;
			_playlist.LoadPlaylistStarted += _playlist_LoadPlaylistStarted;
			// The playlist panel uses its own id and the common button images.
			_playlistPanel = panels.add(PLAYLIST_PANEL, _playlist, (BitmapSource)CommonResources["MainButtonImg"], (BitmapSource)CommonResources["MainButtonPressedImg"], Strings.playlistTooltip);

			//add about panel
			panels.add(PanelTypes.About, new AboutPanel());
			//add settings panel
			panels.add(PanelTypes.Preferences, prefPanel);

			//init initial states
			enableTopPanelButton(PanelTypes.Progress, App.Prefs.PastDownloads.Count != 0);
			// The progress tab is enabled only when there is history; the playlist button stays
			// hidden until showPlaylist(true).
			_progressPanel.Button.Visibility = Visibility.Visible;
			_playlistPanel.Button.Visibility = Visibility.Collapsed;

			AllowDrop = true;

			if (!LicenseManager.License.IsValid())
			{
				switchTopPanel(false);
			}
		}

		private void PrefPanel_SubtitlesPropChanged()
		{
			// Copies the preference into the download manager so grabbers created later use it.
			App.downloads.DownloadSubtitles = App.Prefs.DownloadSubtitles;
		}

		private void ProgressPanel_OnPanelSwitchedToDrop()
		{
			//when the user clicked on plus button to switch to drop panel we should remove progress panel tab
			enableTopPanelButton(PanelTypes.Progress, false);
			showPanel(PanelTypes.Drop);

		}

		private void ProgressPanel_PlaylistCancelled()
		{
			PlayList.cancel();
		}

		private void ProgressPanel_DownloadsCleared()
		{
			App.Prefs.PastDownloads.Clear();
			App.Prefs.SavePastDownloads();
		}

		private void ProgressPanel_AddDownloadToRegistry(DownloadFile dlFile)
		{
			App.Prefs.PastDownloads.Add(dlFile);
			App.Prefs.SavePastDownloads();
		}

		/// <summary>
		/// Only top-level grabbers are removed from App.downloads; playlist children stay with
		/// their playlist.
		/// </summary>
		private void ProgressPanel_DownloadFinished(MediaGrabber grabber)
		{
			if (grabber.Info.parent == null)
			{
				App.downloads.removeGrabber(grabber);
			}

			//remove the download from pending downloads

			var dlFile = App.Prefs.PendingDownloads.FirstOrDefault(x => x.ID == grabber.ID);
			// Matching entries are removed from both pending lists; when none matches, Remove
			// finds nothing and the list is unchanged.
			App.Prefs.PendingDownloads.Remove(dlFile);
			var playlist = App.Prefs.PendingPlaylists.FirstOrDefault(x => x.PlaylistID == grabber.ID);
			App.Prefs.PendingPlaylists.Remove(playlist);

			App.Prefs.SavePendingDownloads();
		}

		private void ProgressPanel_RemoveItemFromProgress(IDisplayItem obj)
		{
			SingleDownloadItem sdi = obj as SingleDownloadItem;
			// Every past entry whose URL matches ignoring case is removed, so duplicates of the
			// same link all go.
			App.Prefs.PastDownloads.RemoveAll((x) => x.DownloadURL.Equals(sdi.VideoUrl, StringComparison.CurrentCultureIgnoreCase));
			App.Prefs.SavePastDownloads();
		}


		private void _playlist_LoadPlaylistStarted(MediaGrabber grabber, List<MediaInfo> selected)
		{
			App.downloads.startLoadPlaylist(grabber, selected, getDefaultDownloadPath(), App.Prefs.Quality, App.Prefs.ConvertOptions, FormatOutput.Original);
		}

		internal static string getDefaultDownloadPath()
		{
			// CheckSilent is passed when resolving the folder.
			return App.FolderPrefs.getFolderPath(FolderCheckAction.CheckSilent);
		}

		private void _playlist_SwitchToPreviousPanel()
		{
			App.MainWnd.switchToPreviousPanel();
		}

		private void _playlist_PlaylistCancelled()
		{
			App.downloads.cancelParser();
			App.MainWnd.showPlaylist(false);
		}

		private void _playlist_OnItemRemoved(IDisplayItem uiItem)
		{
			App.MainWnd.progressPanel.removeDownloadItem(uiItem as SingleDownloadItem);
		}

		private void _playlist_ItemCheckedChanged(PlaylistItem uiItem, bool isChecked)
		{
			App.MainWnd.PlayList.Item_CheckedChanged(uiItem, isChecked);
		}

		private void _playlist_DLStateChanged(MediaInfo Info, IDisplayItem uiItem, DownloadState value, long totalBytes)
		{
			//for playlists info represents playlist info and uiitem represent playlistitem
			App.execInDispatcher(delegate
			{
				Info.parent?.itemStateChanged(value);
				uiItem?.stateChanged(value, totalBytes, Info.isPlaylist ? Info.items.Count : 0);
			});
		}


		private void onDropFileCanvasButtonClick()
		{
			// The animation runs only for the duration of the paste.
			mainPanel.dropFileCanvas.startDragAnimation();
			// doPaste returns null when no row is made, and then nothing is changed.
			SingleDownloadItem sdi = progressPanel.doPaste(App.downloads, OnPlaylist, true, getDefaultDownloadPath(), App.Prefs.Quality, App.Prefs.ConvertOptions, FormatOutput.Original);

			if (sdi != null)
			{
				enableTopPanelButton(PanelTypes.Progress, true);
				sdi.MenuRemoveFromlist.Header = Strings.cancelDownload;
				sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
				sdi.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
				sdi.ContextMenuOpened += Sdi_ContextMenuOpened;
				// Index 0 puts the newest download at the top of the active stack.
				progressPanel.SpDownloads.Children.Insert(0, sdi);
				showPanel(PanelTypes.Progress);
			}
			mainPanel.dropFileCanvas.stopDragAnimation();
		}

		#region ui
		internal MainPanel mainPanel
		{
			get
			{
				return getPanel<MainPanel>(PanelTypes.Drop);
			}
		}

		internal ProgressPanel progressPanel
		{
			get
			{
				return getPanel<ProgressPanel>(PanelTypes.Progress);
			}
		}

		private void MainWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// The animation starts on every key press and is stopped at the end whatever the key.
			mainPanel.dropFileCanvas.startDragAnimation();
			// Only Ctrl+V, with either Ctrl key, pastes a download.
			if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
			{
				if (e.Key == Key.V)
				{
					SingleDownloadItem sdi = progressPanel.doPaste(App.downloads, OnPlaylist, true, getDefaultDownloadPath(), App.Prefs.Quality, App.Prefs.ConvertOptions, FormatOutput.Original);
					if (sdi != null)
					{
						sdi.MenuRemoveFromlist.Header = Strings.cancelDownload;
						sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
						sdi.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
						sdi.ContextMenuOpened += Sdi_ContextMenuOpened;
						enableTopPanelButton(PanelTypes.Progress, true);
						progressPanel.SpDownloads.Children.Insert(0, sdi);
						showPanel(PanelTypes.Progress);
					}
				}
			}
			mainPanel.dropFileCanvas.stopDragAnimation();
		}

		private bool checkDragType(IDataObject data)
		{
			if (!data.GetDataPresent(DataFormats.Text))
				return false;

			// Only text starting with the case-sensitive prefix "http" is accepted, which also
			// covers "https".
			return ((string)data.GetData(DataFormats.Text)).StartsWith("http");
		}

		private void MainWindow_DragOver(object sender, DragEventArgs e)
		{
			// While the playlist is shown, drops are refused.
			if (OnPlaylist)
			{
				e.Effects = DragDropEffects.None;
				return;
			}
			// A drag that allows only Link gets no effect and a hidden cursor.
			if (e.AllowedEffects == DragDropEffects.Link)
			{
				e.Effects = DragDropEffects.None;
				Mouse.SetCursor(Cursors.None);
			}
		}

		private void MainWindow_DragEnter(object sender, DragEventArgs e)
		{
			if (OnPlaylist)
			{
				e.Effects = DragDropEffects.None;
				return;
			}
			// The border is highlighted for any drag and restored in MainWindow_DragLeave.
			BorderBrush = FindResource("HighlightWindowBorder") as System.Windows.Media.SolidColorBrush;
			if (checkDragType(e.Data))
			{
				mainPanel.dropFileCanvas.startDragAnimation();
				e.Effects = DragDropEffects.Link;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}


		}

		private void MainWindow_DragLeave(object sender, DragEventArgs e)
		{
			Window.GetWindow(this).BorderBrush = SystemColors.ActiveBorderBrush;
			mainPanel.dropFileCanvas.stopDragAnimation();
		}

		public void MainWindow_Drop(object sender, DragEventArgs e)
		{
			if (!OnPlaylist)
			{
				mainPanel.dropFileCanvas.startDragAnimation();
				if (checkDragType(e.Data))
				{
					// Any playlist in progress is cancelled before the dropped link is added.
					PlayList.cancel();

					SingleDownloadItem sdi = progressPanel.addDownload(App.downloads, (string)e.Data.GetData(DataFormats.Text), App.Prefs.Quality, FormatOutput.Original);
					// No row for an invalid link or when no grabber was made.
					if (sdi != null)
					{
						sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
						sdi.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
						sdi.ContextMenuOpened += Sdi_ContextMenuOpened;
						prepareDownloadItem(sdi);
						sdi.Grabber.start(App.getDefaultDownloadPath(), App.Prefs.Quality, App.Prefs.ConvertOptions, FormatOutput.Original, false);
					}
				}
			}
			// Called on every path to restore the border and stop the animation.
			MainWindow_DragLeave(sender, e);

		}

		internal void prepareDownloadItem(SingleDownloadItem sdi)
		{
			// A null item is ignored.
			if (sdi != null)
			{
				sdi.MenuRemoveFromlist.Header = Strings.cancelDownload;
				progressPanel.SpDownloads.Children.Insert(0, sdi);
				enableTopPanelButton(PanelTypes.Progress, true);
				showPanel(PanelTypes.Progress);
			}
		}

		internal void ShowPastDownload(DownloadFile dlFile)
		{
			// Past rows are built from the saved DownloadFile; invalid ones are dropped from
			// PastDownloads and get no row.
			SingleDownloadItem sdi = new SingleDownloadItem(dlFile, true, false);
			if (sdi.IsInvalid)
			{
				App.Prefs.PastDownloads.Remove(dlFile);
				return;
			}
			sdi.ContextMenuOpened += Sdi_ContextMenuOpened;
			sdi.OnmenuRemoveAllClick += Sdi_OnmenuRemoveAllClick;
			sdi.CloseDownloadClicked += Sdi_CloseDownloadClicked;
			sdi.MenuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;
			// Appended, so the order follows the calls made by the constructor.
			progressPanel.SpPastDownloads.Children.Add(sdi);
		}

		internal void Sdi_CloseDownloadClicked(IDisplayItem obj)
		{
			SingleDownloadItem sdi = obj as SingleDownloadItem;
			// The row is removed first, then the grabbers of any playlist children, then the
			// item's own grabber.
			App.MainWnd.progressPanel.removeDownloadItemFromStack(App.downloads, obj as SingleDownloadItem);
			if (sdi.Grabber != null)
			{
				if (sdi.Grabber.Info.items != null)
				{
					foreach (MediaInfo item in sdi.Grabber.Info.items)
					{
						App.downloads.removeGrabber(item.grabber);
					}
				}
				App.downloads.removeGrabber(sdi.Grabber);
			}
		}

		internal void Sdi_OnmenuRemoveAllClick(IDisplayItem obj)
		{
			// With active rows this cancels them all; with none it clears the history.
			if (App.MainWnd.progressPanel.SpDownloads.Children.Count > 0)
			{
				App.MainWnd.cancelAllAction();
			}
			else
			{
				App.MainWnd.clearAll();
			}
		}

		internal void Sdi_ContextMenuOpened(IDisplayItem obj)
		{
			SingleDownloadItem sdi = (SingleDownloadItem)obj;
			var spd = App.MainWnd.progressPanel;
			// Remove-all is offered only when more than one active row exists; past rows just get
			// the remove-from-list label.
			if (spd.SpDownloads.Children.Contains(sdi))
			{
				if (spd.SpDownloads.Children.Count > 1)
				{
					sdi.MenuRemoveAll.Visibility = Visibility.Visible;
					sdi.MenuRemoveAll.Header = DownloaderCommon.Properties.Strings.cancelDownloads;
				}
				else
				{
					sdi.MenuRemoveAll.Visibility = Visibility.Collapsed;
				}
				sdi.MenuRemoveFromlist.Header = Strings.cancelDownload;
			}
			else if (spd.SpPastDownloads.Children.Contains(sdi))
			{
				sdi.MenuRemoveFromlist.Header = ToolboxCommon.Properties.Strings.removeFromList;

			}


		}

		/// <summary>
		/// Linear search of the active stack by ID; returns null when no row matches.
		/// </summary>
		public static SingleDownloadItem getCurrentSDIElement(MediaGrabber grabber)
		{
			foreach (var e in App.MainWnd.progressPanel.SpDownloads.Children)
			{
				SingleDownloadItem sdiItem = e as SingleDownloadItem;
				if (sdiItem.ID == grabber.ID)
				{
					return sdiItem;
				}
			}
			return null;
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			if (_isClosing)
				return;

			_isClosing = true;

			// During system shutdown everything is cancelled without asking.
			if (Utils.inShutdownStarted())
			{
				App.downloads.cancelAll();
			}
			else if (App.downloads.hasActiveDownloads())
			{

				// If the user declines, the close is cancelled and the flag reset; the progress
				// panel's size is still stored.
				if (MsgBox.showModal(StringSubsitution.ReplaceParams(Strings.quitWarningLong), DownloaderCommon.Properties.Strings.quitWarningShort, MsgBoxButton.YesNo, MsgBoxImage.Question) == MsgBoxResult.Cancel)
				{
					e.Cancel = true;
					_isClosing = false;
					if (getCurrentPanelID() == (int)PanelTypes.Progress)
					{
						storeWindowSize();
					}
					return;
				}
			}
			if (getCurrentPanelID() == (int)PanelTypes.Progress)
			{
				storeWindowSize();
			}
			// Runs for every close that goes ahead, including shutdown, so unfinished downloads
			// can be resumed next time.
			ExtractUnfinishedDownloadsAndSaveForLater();
		}

		public void ForceClose()
		{
			//just clear all can close the windows if no download running
			App.downloads.cancelAll();
			Close();
		}

		private void MainWindow_Closed(object sender, EventArgs e)
		{
			//just clear all can close the windows if no download running
			App.downloads.cancelAll();
			App.Prefs.SavePastDownloads();
		}

		private void clearAllBtn_Click(object sender, RoutedEventArgs e)
		{
			// The panel's own handler has cleared the history already.
			if (progressPanel.SpDownloads.Children.Count == 0)
				enableDropPanelAndDisableProgress();
		}

		internal void clearAll()
		{
			progressPanel.clearAll();

			if (progressPanel.SpDownloads.Children.Count == 0)
			{
				enableDropPanelAndDisableProgress();
			}
		}

		internal void cancelAllAction()
		{
			// Pending entries are cleared only in memory here; Closing rebuilds and saves the list
			// anyway.
			App.downloads.cancelAll();
			progressPanel.SpDownloads.Children.Clear();

			// The progress tab stays open while history rows remain.
			if (progressPanel.SpPastDownloads.Children.Count == 0)
			{
				enableDropPanelAndDisableProgress();
			}

			App.Prefs.PendingDownloads.Clear();
		}

		/// <summary>
		/// Returns true only when both stacks were empty and the window switched to the drop panel.
		/// </summary>
		internal bool hideIfEmpty()
		{
			if (progressPanel.SpDownloads.Children.Count == 0 &&
				progressPanel.SpPastDownloads.Children.Count == 0)
			{
				enableDropPanelAndDisableProgress();
				return true;
			}
			return false;
		}

		private void enableDropPanelAndDisableProgress()
		{
			enableTopPanelButton(PanelTypes.Progress, false);
			showPanel(PanelTypes.Drop);

		}
		/// <summary>
		/// Showing the playlist hides the progress button, disables the drop tab and refuses drops;
		/// hiding it restores all three and falls back to the drop panel if nothing is listed.
		/// </summary>
		internal void showPlaylist(bool show)
		{
			OnPlaylist = show;
			if (show)
			{
				_progressPanel.Button.Visibility = Visibility.Collapsed;
				_playlistPanel.Button.Visibility = Visibility.Visible;
				showPanel(PLAYLIST_PANEL);
				enableTopPanelButton(PanelTypes.Drop, false);
				AllowDrop = false;
			}
			else
			{
				enableTopPanelButton(PanelTypes.Drop, true);
				_progressPanel.Button.Visibility = Visibility.Visible;
				_playlistPanel.Button.Visibility = Visibility.Collapsed;
				AllowDrop = true;
				hideIfEmpty();
			}
		}

		private void storeWindowSize()
		{
			var panelID = getCurrentPanelID();
			// Only the two resizable panels store their size, so the shared WindowSize always
			// holds their size.
			if (panelID == PLAYLIST_PANEL || panelID == (int)PanelTypes.Progress)
			{
				App.Prefs.WindowSize = new Size(ActualWidth, ActualHeight);
			}
		}

		/// <summary>
		/// Records the previous panel and sets the window size for the target. Targets not handled
		/// here return true; the handled cases set _currentPanel themselves, call
		/// heightAnimationCompleted directly and return false.
		/// </summary>
		protected override bool beforeSwitchAnimation(int prevIdx, int nextIdx)
		{
			int prevID = getPanelIdByIndex(prevIdx);
			int nextID = getPanelIdByIndex(nextIdx);
			_prevPanel = prevID;

			if (nextID == (int)PanelTypes.Progress)
			{
				showPlaylist(false);
			}
			if (prevID == PLAYLIST_PANEL || prevID == (int)PanelTypes.Progress)
			{
				storeWindowSize();
			}

			// Leaving a resizable panel for a fixed one resets to 300 by the default height, e.g.
			// Progress to Drop. Progress to Playlist matches neither clause and falls through to
			// the saved-size branch.
			if ((prevID == PLAYLIST_PANEL && nextID != (int)PanelTypes.Progress) ||
				 (prevID == (int)PanelTypes.Progress && nextID != PLAYLIST_PANEL))
			{
				MinWidth = MinHeight = 0;
				_content.Child = null;
				Width = 300;
				Height = _defaultHeight;
			}
			else if (nextID == PLAYLIST_PANEL || nextID == (int)PanelTypes.Progress)
			{
				SizeToContent = SizeToContent.Manual;
				Width = App.Prefs.WindowSize.Width;
				Height = App.Prefs.WindowSize.Height;
			}
			else if (nextID == (int)PanelTypes.Preferences)
			{
				SizeToContent = SizeToContent.Manual;
				Height = _defaultHeight;
			}
			else
				return true;

			// Set before the call because heightAnimationCompleted reads _currentPanel.
			_currentPanel = nextIdx;
			heightAnimationCompleted();
			return false;
		}

		protected override void heightAnimationCompleted()
		{
			base.heightAnimationCompleted();

			int activeID = getPanelIdByIndex(_currentPanel);
			if (activeID == (int)PanelTypes.Progress || activeID == PLAYLIST_PANEL)
			{
				// The presentation source is fetched but not used in the rest of this method.
				var _windowInterop = PresentationSource.FromVisual(this);

				SizeToContent = SizeToContent.Manual;
				ResizeMode = ResizeMode.CanResize;
				MinWidth = 450;
				MinHeight = _defaultHeight;
				PlaylistPanel playlistPanel = null;
				if (activeID == PLAYLIST_PANEL)
				{
					playlistPanel = getPanel<PlaylistPanel>(PLAYLIST_PANEL);
					// NaN lets the playlist panel size itself to the window again.
					playlistPanel.Width = playlistPanel.Height = double.NaN;

				}
				Width = App.Prefs.WindowSize.Width;
				Height = App.Prefs.WindowSize.Height;
				// Focus is set only after the window takes its stored size.
				if (playlistPanel != null) playlistPanel.initFocus();
			}
			else if (activeID == (int)PanelTypes.Preferences)
			{
				SizeToContent = SizeToContent.Manual;
				Height = _defaultHeight;
			}
			else
			{
				// Fixed panels can only be minimized and have no minimum size.
				ResizeMode = ResizeMode.CanMinimize;
				MinWidth = MinHeight = 0;
			}

		}

		protected override void makeSizeToContentAfterSwitch(int panelIndex)
		{
			int id = getPanelIdByIndex(panelIndex);
			// The resizable panels keep their manual size, so the base size-to-content step is
			// skipped for them.
			if (id != (int)PanelTypes.Progress && id != PLAYLIST_PANEL)
			{
				base.makeSizeToContentAfterSwitch(panelIndex);
			}
		}
		#endregion

		internal void switchToPreviousPanel()
		{
			// If the previous panel was Progress and both stacks are empty, hideIfEmpty has
			// already switched to the drop panel.
			if (_prevPanel == (int)PanelTypes.Progress && hideIfEmpty())
			{
				return;
			}
			showPanel(_prevPanel);
		}

		internal PlaylistPanel PlayList
		{
			get
			{
				// Returns null if the registered panel is not a PlaylistPanel.
				return _playlistPanel.Panel as PlaylistPanel;
			}
		}

		private void MainWindowStateChanged(object sender, EventArgs e)
		{
			// Maximizing is undone at once, so the window stays in the normal state.
			if (WindowState == WindowState.Maximized) WindowState = WindowState.Normal;
		}
	}
}
