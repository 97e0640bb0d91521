/*
 * Draws a horizontal bar split into one coloured segment per cleaning category, each as wide as
 * that category's remaining size is against the total of all categories. The panel stores itself
 * as the static instance, and its static updateValue tells every segment to recompute; it runs
 * when the global calculation or clean finishes and when any checkbox changes. Each segment also
 * follows its own cleaner's progress events. It animates from its current width to the new one,
 * and when the animation completes it sets the final width, turning anything under one unit into
 * zero.
 */
using CleanDriveCommon;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using ToolboxCommon;



namespace CleanDrive
{
	public class AmountIndicator : StackPanel
	{
		static AmountIndicator _instance = null; //for static properties
		internal static double fullWidth => 258.0; //indicator bar width.
		internal static readonly double EXPAND_TIME = 500.0;//expanding/collapsing animation time.

		internal static AmountIndicator Instance => _instance;

		public AmountIndicator()
		{
			// Only the most recently constructed panel is reached by the static updateValue.
			_instance = this;

			UICleanLogic.CalculationFinished += updateValue;
			UICleanLogic.CleanFinished += updateValue;

			// Segments are added in the order UICleanLogic built its entries, so the bar keeps the
			// same category order as the list.
			foreach (var info in UICleanLogic.Infos)
			{
				var segment = new AmountSegment(info);
				Children.Add(segment);
			}
		}

		/// <summary>
		/// Every child is cast to AmountSegment, so the panel must hold nothing else. Instance must
		/// already be set before any of the subscribed events fire.
		/// </summary>
		internal static void updateValue()
		{
			foreach (var child in Instance.Children)
			{
				var segment = (AmountSegment)child;
				segment.updateValue();
			}
		}
	}

	public class AmountSegment : Border
	{
		UICleanLogic _info;

		DoubleAnimation _animation = new DoubleAnimation();
		/// <summary>
		/// Target width of the last animation started; animationCompleted writes it into Width.
		/// </summary>
		internal double _newWidth;

		internal AmountSegment(UICleanLogic info)
		{
			_info = info;
			_info.Cleaner.CalculationStarted += Cleaner_CalculationStarted;
			_info.Cleaner.CalculationProgress += updateValue;
			_info.Cleaner.CalculationFinished += Cleaner_CalculationFinished;
			_info.Cleaner.CleanProgress += updateValue;
			_info.Cleaner.CleanFinished += updateValue;
			info.UIItem.CheckedChanged += UIItem_CheckedChanged;
			// One DoubleAnimation object is reused for every width change of this segment.
			_animation.Completed += animationCompleted;

			BorderThickness = new Thickness(0);
			VerticalAlignment = VerticalAlignment.Stretch;
			Background = _info.Brush;
		}


		private void Cleaner_CalculationFinished()
		{
			Utils.execInDispatcher(() =>
			{
				// All segments are refreshed, not just this one, because a finished calculation
				// changes the total that every width is scaled against.
				AmountIndicator.updateValue();

				var uiInfo = _info.UIItem;
				if (!_info.Cleaner.ContainsFiles)
                {
					uiInfo.DisableHighlightButton();
                }
			}
			);
		}


		private void animationCompleted(Object sender, EventArgs e)
		{
			if (_newWidth < 1.0)
			{
				Width = _newWidth = 0.0;
			}
			else
			{
				Width = _newWidth;
			}
		}

		private void UIItem_CheckedChanged(CleanItemsType type)
		{
			AmountIndicator.updateValue();
		}

		/// <summary>
		/// IsChecked is nullable, so only an explicit false collapses the segment; a checked or
		/// indeterminate item shows its remaining size.
		/// </summary>
		internal void updateValue()
		{
			Utils.execInDispatcher(() =>
			{
				if (_info.UIItem.IsChecked == false)
				{
					animateToValue(0.0);
				}
				else
				{
					animateToValue(_info.Cleaner.RemainedSize);
				}
			});
		}

		void animateToValue(double value)
		{
			// Sizes under 10 MB are drawn as empty, e.g. 5 MB remaining gives width 0.
			if (value < 10.0 * SizeNomination.MB_DENOMINATOR)
			{
				value = 0.0;
			}

			// Stops any width animation still running before the next one is built from the
			// current ActualWidth.
			BeginAnimation(WidthProperty, null);

			double totalSize = UICleanLogic.PreferredSize;

			if (AmountIndicator.fullWidth == 0.0)
			{
				return;
			}

			// A zero total would divide by zero; with it set to 1, a zero value still gives width
			// 0.
			if (totalSize == 0.0) totalSize = 1.0;
			_newWidth = value * AmountIndicator.fullWidth / totalSize;
			// Worked example: fullWidth 258, total 20 GB, value 5 GB gives _newWidth 64.5; growing
			// from 0 takes 64.5 * 500 / 258 = 125 ms, so a full-width sweep lasts 500 ms.
			var duration = Math.Abs(_newWidth - ActualWidth) * AmountIndicator.EXPAND_TIME / AmountIndicator.fullWidth;
			_animation.From = ActualWidth;
			_animation.To = _newWidth;
			_animation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
			BeginAnimation(WidthProperty, _animation);
		}

		private void Cleaner_CalculationStarted()
		{
			if (!_info.Cleaner.IsFolderListEmpty())
			{
				_info.UIItem.CheckboxVisibility = Visibility.Visible;
			}
			// Resets directly without animating, so the bar starts from zero for the new
			// calculation.
			Width = 0.0;
		}
	}
}
