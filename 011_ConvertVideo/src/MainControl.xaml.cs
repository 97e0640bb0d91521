using System.Windows;
using System.Windows.Controls;

namespace ConvertVideo
{
	// PARTIAL CLASS. Usercontrol that contains many functions with event handlers
	public partial class DropPanel : UserControl
	{
		#region prepare
		public DropPanel()
		{
			InitializeComponent();
		}
		#endregion

		#region eventHandler
		/// <summary>
		/// Re-raises the drop canvas button click so the host can handle it without knowing the
		/// canvas.
		/// </summary>
		private void onDropPanelButtonClick()
		{
			DropPanelButtonClick?.Invoke();
		}

		public event System.Action DropPanelButtonClick;
		#endregion
	}
}
