using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Agent
{
	/// <summary>
	/// Allow to delay an animation over a specified time
	/// </summary>
	public class DelayedExpander : Expander
	{
		/// <summary>
		/// This is in milliseconds per 100 pixels. At 100, a 250-pixel change takes 250 ms.
		/// </summary>
		private double stepSpeed = 100.0;//speed depends on default animation duration

		ScrollViewer _view;     //when expander grow/shrink, it is a ScrollViewer that animate its Height (see expander template)
		FrameworkElement _content;  //the real content of the expander
		ExpanderHeader _headerButton;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_view = this.Template.FindName("ExpanderContentScrollView", this)  as ScrollViewer;
			ContentPresenter presenter = this.Template.FindName("ExpanderContent",this) as ContentPresenter;
			// The content is captured once per template, and a missing ExpanderContent part would
			// throw here.
			_content = presenter.Content as FrameworkElement;
			_headerButton = this.Template.FindName("ExpanderButton", this) as ExpanderHeader;
			// Without this, a collapsed expander would show its full content until the first
			// toggle.
			animateHeight(false);//set _view to 0 if collapsed
		}

		public ExpanderHeader HeaderButton
		{
			get { return _headerButton; }
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == Expander.IsExpandedProperty)
			{
				this.animateHeight(false);
			}
		}

		/// <summary>
		/// The height always animates toward the content height when expanded and toward 0 when
		/// collapsed. If showAction is true, the expander is forced open first.
		/// </summary>
		public void animateHeight(bool showAction = false)
		{
			if (_content == null)
				return;

			double height = 0;
			WrapPanel panel = this.Content as WrapPanel;
			if ( showAction || this.IsExpanded )
			{
				this.IsExpanded = true;
				// An empty WrapPanel keeps the target height at 0, so the expander opens with no
				// visible area.
				if (panel == null || panel.Children.Count > 0)
					height = _content.ActualHeight + _content.Margin.Top + _content.Margin.Bottom;
			}
			
			if (_view != null)
			{
				double currentH = _view.Height;
				// An unset Height is NaN and cannot be animated from, so it is pinned to 0 first.
				if (Double.IsNaN(currentH))
				{
					_view.Height = 0.0;
					currentH = 0;
				}
				double ms = stepSpeed / 100.0 * Math.Abs(currentH - height);
				// If the height is already at the target, no animation starts and the last value
				// stays in place.
				if (currentH != height)
				{
					DoubleAnimation anim = new DoubleAnimation(height, new Duration(TimeSpan.FromMilliseconds(ms)));
					_view.BeginAnimation(ScrollViewer.HeightProperty, anim);
				}
			}
		}
	}
}
