/*
 * Shows a small borderless, topmost, transparent badge beside the top-right corner of a DragWindow
 * while a tool icon is dragged. DragWindow owns one instance. It hides the badge when the main
 * window reports a Normal action. Otherwise it shows the badge and calls updateSign on each
 * update, so the badge follows the drag and its glyph reflects the reported action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Agent.UI
{
	internal class DragSignWindow : Window
	{
		const double CONTENT_SIZE = 22.0;
		const double CONTENT_OFFSET = 18.0;
		const double FONT_SIZE = 16.0;

		Grid _content = new Grid()
		{
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalAlignment = HorizontalAlignment.Center,
		};

		TextBlock _label;

		internal DragSignWindow()
		{
			Topmost = true;
			Background = Brushes.Transparent;
			Width = 24;
			Height = 24;
			AllowsTransparency = true;
			WindowStyle = WindowStyle.None;
			ShowInTaskbar = false;
			Content = _content;

			Border b = new Border() { Width = CONTENT_SIZE, Height = CONTENT_SIZE, Background = UIHelpers.brushFromString("#F4F4F5"), BorderBrush = UIHelpers.brushFromString("#D7D7D8"), BorderThickness = new Thickness(1) };
			_content.Children.Add(b);

			_label = new TextBlock() { Style = FindResource("Buttons.SymbolContent") as Style };
			_label.FontSize = FONT_SIZE;
			TextOptions.SetTextRenderingMode(_label, TextRenderingMode.ClearType);
			b.Child = _label;
		}

		internal void updateSign(DragWindow owner, DragAction state)
		{
			// With the owner at Left 100, Top 200 and ActualWidth 60, the badge goes to (142,
			// 194): 18 in from the right edge and 6 above the top.
			Point pt = new Point(owner.Left + owner.ActualWidth - CONTENT_OFFSET, owner.Top - CONTENT_SIZE + CONTENT_OFFSET - 2);


			DragWindow.Monitor m = owner.getMonitorForPoint(pt);
			if (m != null)
			{
				// what is written in the context of secondary monitor as 96dpi has to be upscaled according to monitor dpi
				pt.X *= m.dpi.DpiScaleX;
				pt.Y *= m.dpi.DpiScaleY;
				pt = owner.scaleDependToMonitor(pt); // and we again need to correct it
			}

			Left = pt.X;
			Top = pt.Y;

			// None and StopAction share the red glyph; any other unlisted action leaves the badge
			// empty.
			switch (state)
			{
			case DragAction.None:
			case DragAction.StopAction:
				_label.Foreground = Brushes.Red;
				_label.Text = '\uE25B'.ToString();
				break;

			case DragAction.WillAdd:
				_label.Foreground = Brushes.Black;
				_label.Text = '\uECC8'.ToString();
				break;

			case DragAction.WillRemove:
				_label.Foreground = Brushes.Black;
				_label.Text = '\uECC9'.ToString();
				break;

			default:
				_label.Text = "";
				break;
			}
		}
	}
}
