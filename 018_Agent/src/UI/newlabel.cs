/*
 * A Border-derived control whose content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace Agent.UI
{
	public partial class NewLabel : Border
	{
		public NewLabel()
		{
			InitializeComponent();
		}
	}
}
