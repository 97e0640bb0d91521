/*
 * Lays a bold notice over the given grid, keeps it fully visible for two seconds, fades its
 * opacity from 1 to 0 over fadeMs milliseconds and then removes it from the grid; a null grid
 * shows nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Agent.Properties;

namespace Agent.License.Views
{
	/// <summary>
	/// A short "licence activated" notice over a panel; it fades out and goes away.
	/// </summary>
	internal static class LicenseActivatedPanel
	{
		private static readonly TimeSpan SHOW_TIME = TimeSpan.FromSeconds(2);

		internal static void show(Grid host, int fadeMs)
		{
			if (host == null)
				return;
			var notice = new Border
			{
				Background = Brushes.White, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1), Padding = new Thickness(16),
				HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
				Child = new TextBlock { Text = Strings.license_activated, FontWeight = FontWeights.Bold }
			};
			// Spanning every row and column, at least one of each, centres the notice over the
			// whole grid; the z-index keeps it above the other children.
			Grid.SetRowSpan(notice, Math.Max(1, host.RowDefinitions.Count));
			Grid.SetColumnSpan(notice, Math.Max(1, host.ColumnDefinitions.Count));
			Panel.SetZIndex(notice, 100);
			host.Children.Add(notice);
			// BeginTime delays the fade by SHOW_TIME, so with fadeMs 500 the notice is gone about
			// 2.5 seconds after it appears.
			var fade = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(fadeMs)) { BeginTime = SHOW_TIME };
			fade.Completed += (s, e) => host.Children.Remove(notice);
			notice.BeginAnimation(UIElement.OpacityProperty, fade);
		}
	}
}
