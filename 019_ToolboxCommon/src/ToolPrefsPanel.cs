using System.Windows.Controls;

namespace ToolboxCommon
{
	/// <summary>
	/// Lets the user set tool prefs.
	/// </summary>
	public class ToolPrefsPanel : UserControl
	{
		/// <summary>
		/// Has no members of its own. The public parameterless constructor is what XAML
		/// instantiation needs.
		/// </summary>
		public ToolPrefsPanel() { }
	}
}
