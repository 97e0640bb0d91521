using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Shell;
using Microsoft.Win32;
using ArchiveCommon;
using ToolboxCommon;
using EncryptFiles.Properties;

namespace EncryptFiles {
	/// <summary>
	/// Main window: the drop area, and the main panel that encrypts the dropped or picked files, or
	/// decrypts a dropped container.
	/// </summary>
	public partial class MainWindow : ToolMainWindow {
		public MainWindow() : base(PanelTypes.Drop) {
			InitializeComponent();
		}

		internal MainPanel MainPanel => getPanel<MainPanel>(PanelTypes.Progress);

		private DropPanel dropPanel => getPanel<DropPanel>(PanelTypes.Drop);

		protected override void preparePanels(ToolPanelCollection panels) {
			var drop = new DropPanel();
			drop.dropFileCanvas.CanvasDescription = Strings.dropDescription;
			drop.dropFileCanvas.CanvasAction = Strings.openFiles;
			drop.OnOpenButtonPressed += onOpenButtonPressed;
			drop.OnFilesDropped += loadFiles;
			panels.add(PanelTypes.Drop, drop);
			panels.add(PanelTypes.Progress, new MainPanel());
			panels.add(PanelTypes.About, new AboutPanel());
			enableTopPanelButton(PanelTypes.Progress, false);
		}

		/// <summary>
		/// One container is decrypted unless files are being gathered for encryption; anything else
		/// is encrypted. Nothing is taken while a job runs.
		/// </summary>
		internal void loadFiles(string[] files) {
			if (files == null || files.Length == 0 || MainPanel.CurrentlyInProgress)
				return;
			bool oneContainer = files.Length == 1 && File.Exists(files[0])
				&& string.Equals(Path.GetExtension(files[0]), SevenZWrapper.ENC_EXT, StringComparison.OrdinalIgnoreCase);
			if (MainPanel.CurrentMode != EncryptMode.Encrypt && !oneContainer)
				MainPanel.ShowEncryptPanel(files);
			else
				MainPanel.LoadFiles(files);
			enableTopPanelButton(PanelTypes.Progress, true);
			showPanel(PanelTypes.Progress);
		}

		private void onOpenButtonPressed() {
			var dlg = new OpenFileDialog { Multiselect = true };
			if (dlg.ShowDialog().GetValueOrDefault())
				loadFiles(dlg.FileNames);
		}

		internal void returnToDropPanel() {
			showPanel(PanelTypes.Drop);
			enableTopPanelButton(PanelTypes.Progress, false);
		}

		internal void reportProgress(TaskbarItemProgressState state, double value) {
			if (TaskbarItemInfo == null)
				TaskbarItemInfo = new TaskbarItemInfo();
			TaskbarItemInfo.ProgressState = state;
			TaskbarItemInfo.ProgressValue = value;
		}

		/// <summary>
		/// Once the main panel is in place, its password box takes the focus.
		/// </summary>
		protected override void heightAnimationCompleted() {
			base.heightAnimationCompleted();
			if (getCurrentPanelID() == (int)PanelTypes.Progress)
				MainPanel.switchCompleted();
		}

		private void MainWindow_DragOver(object sender, DragEventArgs e) {
			e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
			e.Handled = true;
		}

		private void MainWindow_Drop(object sender, DragEventArgs e) {
			dropPanel.PasteCanvas_Drop(sender, e);
		}

		/// <summary>
		/// A running job is cancelled when the window closes.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
			if (MainPanel.CurrentlyInProgress)
				MainPanel.Cancel();
			base.OnClosing(e);
		}
	}
}
