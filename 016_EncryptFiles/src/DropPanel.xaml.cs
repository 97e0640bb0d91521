/*
 * Drop target that passes dropped file paths and open-button presses to its host through two
 * events. The canvas animation is stopped once a drop ends or the drag leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EncryptFiles {
	public partial class DropPanel : UserControl {

		public event Action OnOpenButtonPressed;

		public event Action<string[]> OnFilesDropped;

		public DropPanel() {
			InitializeComponent();
		}

		/// <summary>
		/// Drops that carry no files are ignored, but the animation is stopped in every case.
		/// </summary>
		public void PasteCanvas_Drop(object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				dropFileCanvas.startDragAnimation();
				var filesAsArray = (string[])e.Data.GetData(DataFormats.FileDrop);
				OnFilesDropped?.Invoke(filesAsArray);
			}
			dropFileCanvas.stopDragAnimation();
		}

		private void dropFileCanvasButtonClick() {
			OnOpenButtonPressed?.Invoke();
		}

		private void UserControl_DragLeave(object sender, DragEventArgs e) {
			dropFileCanvas.stopDragAnimation();
		}
	}
}
