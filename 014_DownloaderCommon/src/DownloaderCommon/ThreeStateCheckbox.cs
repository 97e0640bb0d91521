/*
 * A checkbox whose click never lands on the indeterminate state: null becomes checked, otherwise
 * the value flips, so only code can make it indeterminate.
 */
using System.Windows.Controls;
using System.Windows;


namespace DownloaderCommon
{
	//--------------------------- ThreeStateCheckbox ------------------------------
	class ThreeStateCheckbox : CheckBox
	{
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Template.FindName("IndeterminateMark", this);
		}
		protected override void OnToggle()
		{
			if (!IsChecked.HasValue)
			{
				IsChecked = true;
			}
			else
			{
				IsChecked = !IsChecked.Value;
			}
		}
	}
}
