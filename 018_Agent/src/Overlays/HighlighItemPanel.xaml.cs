/*
 * Highlights one tool from the library for the user by placing a disabled copy of its button over
 * this overlay's content grid, at the spot where the real button sits. show() finds the library
 * button for ItemToShow and passes it to setButtonToDisplay. That method switches to the library
 * view, resets the tag filter or scrolls as needed, and ends in showHighlightElements, which adds
 * the copy. proceed() holds back the base proceed by SHOW_DELAY using a timer, and show() and
 * hide() cancel that pending timer. A missing button or item leads to closeClicked, which raises
 * OnCloseClicked.
 */
using Agent.UI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Agent.Views;
using ToolboxCommon;

namespace Agent.Overlays
{
	public partial class HighlighItemPanel : OverlayPanel
	{
		/// <summary>
		/// Gap between proceed() and the base proceed. If show or hide kills the timer before then,
		/// the base call never runs.
		/// </summary>
		readonly static TimeSpan SHOW_DELAY = TimeSpan.FromMilliseconds(300);

		/// <summary>
		/// Non-null only while a delayed proceed is pending. killTimer sets it back to null so that
		/// a later proceed can arm a new one.
		/// </summary>
		DispatcherTimer _timer;
		/// <summary>
		/// Last button passed to setButtonToDisplay. The dispatcher and view-switch callbacks read
		/// it later.
		/// </summary>
		InPanelButton _buttonToShow;

		internal ToolInfo ItemToShow { get; set; }
		internal bool HidePrefsButton { get; set; } = false;

		public HighlighItemPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns false only for a null button and true otherwise, even when drawing the highlight
		/// is deferred. A fully visible button in the library view is drawn at once. Otherwise
		/// drawing goes through ResetFilter, which runs directly or after the switch to the library
		/// view completes.
		/// </summary>
		protected bool setButtonToDisplay(InPanelButton btn)
		{
			_buttonToShow = btn;
			if (_buttonToShow == null)
				return false;

			if (MainView.CurrentView == ToolViews.Library)
			{
				if (isButtonInView())
					showHighlightElements();
				else
					ResetFilter();
			}
			else
			{
				MainView.Instance.switchView(ToolViews.Library, (curr, prev) =>
				{
					ResetFilter();
				});
			}

			return true;
		}

		/// <summary>
		/// Checks the first tag button when CurrentTag is not 0. Layout, scrolling and drawing then
		/// run through the dispatcher, so positions are read after the filter change has been
		/// applied.
		/// </summary>
		private void ResetFilter()
		{
			if (LibraryView.CurrentTag != 0)
				(LibraryView.Instance._tagsPanel.Children[0] as TagButton).IsChecked = true;


			//end current message
			Utils.execInDispatcher(() =>
			{
				this.UpdateLayout();//update layout after changing tags filter
				LibraryView.scrollToButton(_buttonToShow, 64);
				showHighlightElements();
			});
		}

		/// <summary>
		/// Builds a rect from the scroll container's screen origin and this panel's size, and
		/// requires both button corners to lie inside it. Example: origin (100,50) and size 400x300
		/// give x 100..500 and y 50..350. A button at (120,60) sized 200x40 ends at (320,100), so
		/// the result is true. Without a scroll container the result is false.
		/// </summary>
		private bool isButtonInView()
		{
			var scr = UIHelpers.getContainerScroll(_buttonToShow);
			if (scr != null)
			{
				var location = _buttonToShow.Location;
				var scrOrigin = scr.PointToScreen(new Point(0, 0));
				var scrVisibleRect = new Rect(scrOrigin.X, scrOrigin.Y, ActualWidth, ActualHeight);
				bool topLeftInView = scrVisibleRect.Contains(location);
				var bottomRight = location + new Vector(_buttonToShow.ActualWidth, _buttonToShow.ActualHeight);
				return topLeftInView & scrVisibleRect.Contains(bottomRight);
			}
			return false;
		}

		private void showHighlightElements()
		{
			if (_buttonToShow == null || ItemToShow == null)
			{
				closeClicked();
				return;
			}

			if (_buttonToShow != null)
			{
				InPanelButton layerBtn = null;
				if (_buttonToShow is ToolWideButton)
				{
					// A wide list button is copied as a selected ToolWideButton stretched across
					// the grid. Every other kind becomes an ImagedButton with a radial gradient
					// background.
					layerBtn = new ToolWideButton(_buttonToShow.ContentItem as ToolInfo, null);
					(layerBtn as ToolWideButton).IsSelected = true;
					layerBtn.HorizontalAlignment = HorizontalAlignment.Stretch;
				}
				else
				{
					layerBtn = new ImagedButton(_buttonToShow.ContentItem as ToolInfo, null, true) { Background = new RadialGradientBrush(UIHelpers.colorFromString("#6E737E"), UIHelpers.colorFromString("#006E737E")) };
					layerBtn.HorizontalAlignment = HorizontalAlignment.Left;
				}

				// Disabled, so the copy does not react to input meant for the overlay.
				layerBtn.IsEnabled = false;
				layerBtn.VerticalAlignment = VerticalAlignment.Top;
				// TranslatePoint gives the original's top-left in grid coordinates. With Top and
				// Left alignment, the margin places the copy exactly over the original.
				var pt = _buttonToShow.TranslatePoint(new Point(0, 0), _contentGrid);
				_contentGrid.Children.Add(layerBtn);
				layerBtn.Margin = new Thickness(pt.X, pt.Y, 0, 0);
			}
		}

		/// <summary>
		/// base.show() runs first so IsShown is set, and any pending delayed proceed is cancelled
		/// before the lookup.
		/// </summary>
		internal override bool show()
		{
			base.show();
			killTimer();
			var button = LibraryView.getButton(ItemToShow);
			if (button != null)
			{
				//Try to highlight element
				if (!setButtonToDisplay(button))
				{
					closeClicked();
					return false;
				}
			}
			else//or close pointer if failed
			{
				Logging.PTLog("Failed to hightlight item. Button not found: " + ItemToShow?.toolID);
				closeClicked();
				return false;
			}


			return true;
		}

		internal override void proceed()
		{
			if (ItemToShow == null)
			{
				closeClicked();
				return;
			}

			// The timer is created only when none is pending, so repeated proceed calls within 300
			// ms do not restart the delay. IsEnabled = true starts it immediately.
			if (_timer == null)
			{
				_timer = new DispatcherTimer() { Interval = SHOW_DELAY, IsEnabled = true };
				_timer.Tick += (s, e) =>
				{
					(s as DispatcherTimer)?.Stop();
					killTimer();
					base.proceed();
				};
			}
		}

		/// <summary>
		/// Stops a pending delayed proceed so it cannot reopen the overlay after hiding.
		/// </summary>
		internal override void hide()
		{
			killTimer();
			base.hide();
		}

		void killTimer()
		{
			_timer?.Stop();
			_timer = null;
		}

		internal override OverlayPanels OverlayType
		{
			get { return OverlayPanels.HightlightButtonView; }
		}
	}
}
