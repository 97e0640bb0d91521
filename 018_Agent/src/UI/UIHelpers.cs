using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using Agent.Overlays;

namespace Agent
{
	/// <summary>
	/// Small helpers of the agent's views: hit tests in screen coordinates, colours, clones and the
	/// little animations of the dashboard and the tutorial.
	/// </summary>
	internal static class UIHelpers
	{
		internal static bool isScreenPointInElement(FrameworkElement element, Point screenPt)
		{
			if (element == null || !element.IsVisible || PresentationSource.FromVisual(element) == null)
				return false;
			Point p = element.PointFromScreen(screenPt);
			return p.X >= 0 && p.Y >= 0 && p.X < element.ActualWidth && p.Y < element.ActualHeight;
		}

		internal static Color colorFromString(string color)
		{
			return (Color)ColorConverter.ConvertFromString(color);
		}

		internal static SolidColorBrush brushFromString(string color)
		{
			return new SolidColorBrush(colorFromString(color));
		}

		internal static ScrollViewer getContainerScroll(DependencyObject element)
		{
			for (var p = element == null ? null : VisualTreeHelper.GetParent(element); p != null; p = VisualTreeHelper.GetParent(p))
			{
				if (p is ScrollViewer sv)
					return sv;
			}
			return null;
		}

		/// <summary>
		/// A copy of the element made through XAML: its properties, not its handlers.
		/// </summary>
		internal static T cloneUIElement<T>(T element) where T : UIElement
		{
			string xaml = XamlWriter.Save(element);
			using (var reader = XmlReader.Create(new StringReader(xaml)))
				return (T)XamlReader.Load(reader);
		}

		internal static void fadeInOutText(UIElement element, TimeSpan time)
		{
			element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, time));
		}

		internal static void animateBlink(UIElement element, TimeSpan time)
		{
			element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0.3, time) { AutoReverse = true });
		}

		/// <summary>
		/// Draws a dashed line p0-p1-p2 that appears over time, with an arrow head at p2 whose sides
		/// are capSize long at capAngle degrees to the line.
		/// </summary>
		internal static void drawArrow(Grid container, Point p0, Point p1, Point p2, TimeSpan time, Brush brush, double thickness,
			double capSize, double capAngle, double dash, double gap)
		{
			var line = new Polyline { Points = new PointCollection { p0, p1, p2 }, Stroke = brush, StrokeThickness = thickness,
				StrokeDashArray = new DoubleCollection { dash, gap }, IsHitTestVisible = false };
			Vector dir = p2 - p1;
			if (dir.Length == 0)
				dir = p2 - p0;
			dir.Normalize();
			double a = capAngle * Math.PI / 180;
			Vector back = -dir * capSize;
			Vector side1 = new Vector(back.X * Math.Cos(a) - back.Y * Math.Sin(a), back.X * Math.Sin(a) + back.Y * Math.Cos(a));
			Vector side2 = new Vector(back.X * Math.Cos(-a) - back.Y * Math.Sin(-a), back.X * Math.Sin(-a) + back.Y * Math.Cos(-a));
			var cap = new Polyline { Points = new PointCollection { p2 + side1, p2, p2 + side2 }, Stroke = brush, StrokeThickness = thickness, IsHitTestVisible = false };
			foreach (var shape in new Shape[] { line, cap })
			{
				container.Children.Add(shape);
				shape.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, time));
			}
		}

		/// <summary>
		/// Flies a copy of the image from where it is to flyTo (in the container's coordinates),
		/// shrinking to endScale and fading to endOpacity, then removes the copy.
		/// </summary>
		internal static void drawFlyAnimation(Grid container, Image source, Point flyTo, TimeSpan time, double endScale, double endOpacity)
		{
			if (source == null || source.Source == null)
				return;
			Point from = source.TranslatePoint(new Point(0, 0), container);
			var img = new Image { Source = source.Source, Width = source.ActualWidth, Height = source.ActualHeight,
				HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, IsHitTestVisible = false,
				RenderTransformOrigin = new Point(0.5, 0.5) };
			var translate = new TranslateTransform(from.X, from.Y);
			var scale = new ScaleTransform(1, 1);
			img.RenderTransform = new TransformGroup { Children = { scale, translate } };
			Grid.SetRowSpan(img, Math.Max(1, container.RowDefinitions.Count));
			container.Children.Add(img);

			var duration = new Duration(time);
			translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(flyTo.X - source.ActualWidth / 2, duration));
			translate.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(flyTo.Y - source.ActualHeight / 2, duration));
			scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(endScale, duration));
			scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(endScale, duration));
			var fade = new DoubleAnimation(endOpacity, duration);
			fade.Completed += (s, e) => container.Children.Remove(img);
			img.BeginAnimation(UIElement.OpacityProperty, fade);
		}

		/// <summary>
		/// The debug switches that show an overlay: --whatsnew and --tutorial.
		/// </summary>
		internal static void performActionByArgs(string[] args)
		{
			if (args.Contains(App.dbgWhatsNewParam))
				Overlay.showBanner(OverlayPanels.WhatsNewView);
			else if (args.Contains(App.dbgTutorialParam))
				Overlay.showBanner(OverlayPanels.PresentationView);
		}
	}
}
