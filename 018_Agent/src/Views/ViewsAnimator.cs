/*
 * Slides one element out and another in inside a Grid by animating a double on the container. The
 * value is a custom dependency property, and the animator instance is stored on the container as
 * well. The static change callback reads that stored animator and calls update, which turns the
 * value into opposite margins on the left and right elements. finalize removes the outgoing
 * element, resets margins and reports completion. It runs at the end of the animation, at the
 * start of the next perform, or immediately when animation is forced off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Agent.Views
{
	class ViewsAnimator
	{
		internal delegate void SwitchHandler(FrameworkElement current, FrameworkElement prevPanel);

		protected static int ANIM_TIME_MS = 500;
		
		/// <summary>
		/// A null container means the main window's mainGrid. Any animTimeMs of zero or less falls
		/// back to ANIM_TIME_MS, 500 ms.
		/// </summary>
		internal ViewsAnimator(Grid container = null, int animTimeMs = -1 /* if -1 we will used default */)
		{
			_container = container ?? App.MainWnd.mainGrid;
			_animTime = new System.Windows.Duration(System.TimeSpan.FromMilliseconds(
				animTimeMs > 0 ? animTimeMs : ANIM_TIME_MS));

		}

		protected virtual Duration AnimationTime => _animTime;

        internal virtual void perform (FrameworkElement fromPanel, FrameworkElement toPanel, AnimationDirection direction, 
			SwitchHandler switchStarting = null, SwitchHandler switchFinished = null)
		{
			// Finishing any pending switch first, and then clearing the running animation, means
			// the old outgoing panel is removed before new panels are placed.
			finalize();
			// The animator must be stored on the container before the animation starts, so
			// coefficientChanged can find this instance.
			_container.SetValue(animatorProperty, this);
			_container.BeginAnimation(coeffProperty, null);
			_switchFinished = switchFinished;

			_direction = direction;

			if (!_container.Children.Contains(fromPanel))
			{
				_container.Children.Add(fromPanel);
			}

			if (!_container.Children.Contains(toPanel))
            {
				_container.Children.Add(toPanel);
			}
			
			_current = toPanel;
			_prev = fromPanel;

			if (switchStarting != null)
            {
				switchStarting(_current, _prev);
			}

			DoubleAnimation anim = null;

			validateDirection();

			// For ToLeft, the coefficient runs 0 to 1: the old panel is on the left and leaves
			// leftward, while the new one enters from the right. For ToRight the roles swap and it
			// runs 1 to 0.
			switch (_direction)
            {
				case AnimationDirection.ToLeft:
				_left = fromPanel;
				_right = toPanel;
				update(0);
				anim = new DoubleAnimation(0, 1, AnimationTime);
				break;

				case AnimationDirection.ToRight:
				_left = toPanel;
				_right = fromPanel;
				update(1);
				anim = new DoubleAnimation(1, 0, AnimationTime);
				break;

				// With no animation, finalize runs at once: the old panel is removed, the new
				// panel's margin is reset and switchFinished is invoked.
				case AnimationDirection.ForcedNoAnimation:
				finalize();
				return;
			}			
			anim.Completed += animationCompleted;
			_container.BeginAnimation(coeffProperty, anim);
		}

		/// <summary>
		/// When the target is normalAgentFace, any animated direction becomes ToRight.
		/// </summary>
		protected virtual void validateDirection()
		{
			if (_current == App.MainWnd.normalAgentFace && _direction != AnimationDirection.ForcedNoAnimation)
				_direction = AnimationDirection.ToRight;
		}

		/// <summary>
		/// The callback is static and fires for any Grid carrying the property. It acts only when a
		/// ViewsAnimator is stored on that Grid.
		/// </summary>
		private static void coefficientChanged(DependencyObject obj, DependencyPropertyChangedEventArgs evn)
		{
			ViewsAnimator anim = obj.GetValue(animatorProperty) as ViewsAnimator;
			if (null != anim)
			{
				anim.update((double)evn.NewValue);
			}
		}

		private static readonly DependencyProperty coeffProperty = 
			DependencyProperty.Register(
			 "ViewsAnimatorCoeff", typeof(double), typeof(Grid), 
			new PropertyMetadata(new PropertyChangedCallback(coefficientChanged)));

		private static readonly DependencyProperty animatorProperty = 
			DependencyProperty.Register("ViewsAnimator", typeof(object), typeof(Grid));

		/// <summary>
		/// For a width of 400 and k = 0.25, the left element gets margins -100/100 and is shifted
		/// 100 left. The right element uses 1 - k = 0.75, giving margins 300/-300, so it sits 300
		/// from the left edge.
		/// </summary>
		protected virtual void update(double k)
		{
			double wid = _container.ActualWidth;
			Thickness th = new Thickness(-wid * k, 0, wid * k, 0);
			_left.Margin = th;

			k = 1 - k;
			th = new Thickness(wid * k, 0, -wid * k, 0);

			_right.Margin = th;
		}

		void animationCompleted(object sender, EventArgs e)
		{
			finalize();
		}

		/// <summary>
		/// _prev acts as a guard. The first call after a switch removes the old panel and invokes
		/// switchFinished, and any later call does nothing until the next perform.
		/// </summary>
		internal virtual void finalize()
		{
			if (null != _prev)
			{
				_container.Children.Remove(_prev);
				_current.Margin = new Thickness(0);
				if (null != _switchFinished)
                {
					_switchFinished(_current, _prev);
				}
				_prev = null;
			}
		}

		protected FrameworkElement _left;
		protected FrameworkElement _right;

		protected FrameworkElement _current;
		protected FrameworkElement _prev;
		SwitchHandler _switchFinished;

		protected AnimationDirection _direction;
		protected Grid _container;
		protected Duration _animTime;
	}
}
