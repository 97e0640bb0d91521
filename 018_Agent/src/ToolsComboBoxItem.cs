/*
 * A combo box entry that pairs a tool identifier with a white, left-padded text block showing the
 * tool name. The name is also mirrored into a dependency property.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Agent
{
	public class ToolsComboBoxItem : ComboBoxItem
	{
		public string ToolID { get; }

		public ToolsComboBoxItem( string toolID, string toolName )
		{
			// FindResource throws if "comboTexts" cannot be found. The as cast gives null only
			// when the resource found is not a Style.
			var nameTextStyle = this.FindResource("comboTexts") as Style;
			NameTextBlock = new TextBlock
			{
				Foreground = Brushes.White,
				Margin		= new Thickness( 8, 0, 0, 0 ),
				Style = nameTextStyle
			};
			this.Content = NameTextBlock;
			this.Height	 = ITEM_HEIGHT;
			
			NameText = toolName;

			ToolID = toolID;
		}
		
		internal static readonly double ITEM_HEIGHT = 26;
		
		
		
		public TextBlock NameTextBlock { get; private set; }
		public string    NameText
		{
			get => NameTextBlock.Text;
			set
			{
				// Writing through this setter keeps the text block and NameTextProp in step.
				NameTextBlock.Text = value;
				SetValue( NameTextProp, value );
			}
		}
		
		public static readonly DependencyProperty NameTextProp = DependencyProperty.Register( "NameText", typeof( string ), typeof( ToolsComboBoxItem ) );
	}
}
