using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Agent.Views;

namespace Agent
{
	/// <summary>
	/// A still picture of a control as it looks now, to animate in its place.
	/// </summary>
	public class ControlImpostor : Image
	{
		public ControlImpostor(FrameworkElement original)
		{
			double w = Math.Max(1, original.ActualWidth), h = Math.Max(1, original.ActualHeight);
			Width = original.ActualWidth;
			Height = original.ActualHeight;
			if (original.ActualWidth > 0 && original.ActualHeight > 0)
			{
				var dpi = VisualTreeHelper.GetDpi(original);
				var bmp = new RenderTargetBitmap((int)Math.Ceiling(w * dpi.DpiScaleX), (int)Math.Ceiling(h * dpi.DpiScaleY),
					dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
				bmp.Render(original);
				Source = bmp;
			}
		}
	}

	/// <summary>
	/// Grows a control from nothing (Increase) or shrinks it away (Decrease); a shrunk animator
	/// takes itself off its panel at the end.
	/// </summary>
	public class ScaleAnimator : Border
	{
		public enum Direction { Increase, Decrease }

		public event EventHandler Complete;

		private readonly ScaleTransform _scale = new ScaleTransform(1, 1);

		public ScaleAnimator(FrameworkElement content)
		{
			Child = content;
			RenderTransformOrigin = new Point(0.5, 0.5);
			RenderTransform = _scale;
			IsHitTestVisible = false;
		}

		public void animate(Direction direction, TimeSpan time, bool overshoot = false)
		{
			double from = direction == Direction.Increase ? 0 : 1, to = 1 - from;
			var anim = new DoubleAnimation(from, to, new Duration(time));
			if (overshoot && direction == Direction.Increase)
				anim.EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.4 };
			anim.Completed += (s, e) =>
			{
				if (direction == Direction.Decrease)
					(Parent as Panel)?.Children.Remove(this);
				Complete?.Invoke(this, EventArgs.Empty);
			};
			_scale.BeginAnimation(ScaleTransform.ScaleYProperty, anim.Clone());
			_scale.BeginAnimation(ScaleTransform.ScaleXProperty, anim);
		}
	}
}

namespace Agent.Views
{
	/// <summary>
	/// Switches panels by cross-fading them instead of sliding: Forward and Backwards fade, None
	/// switches at once.
	/// </summary>
	class FadeInOutAnimator : ViewsAnimator
	{
		internal FadeInOutAnimator(Grid container, int animTimeMs = -1) : base(container, animTimeMs)
		{
		}

		protected override void validateDirection()
		{
			switch (_direction)
			{
				case AnimationDirection.Forward:
					_direction = AnimationDirection.ToLeft;
					break;
				case AnimationDirection.Backwards:
					_direction = AnimationDirection.ToRight;
					break;
				case AnimationDirection.None:
					_direction = AnimationDirection.ForcedNoAnimation;
					break;
			}
		}

		protected override void update(double k)
		{
			_left.Margin = _right.Margin = new Thickness(0);
			_left.Opacity = 1 - k;
			_right.Opacity = k;
		}

		internal override void finalize()
		{
			if (_current != null)
				_current.Opacity = 1;
			base.finalize();
		}
	}
}
