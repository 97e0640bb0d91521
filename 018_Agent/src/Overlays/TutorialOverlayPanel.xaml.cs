/*
 * Two-page tutorial overlay: a library page, then a dashboard page. Each page clones real UI
 * elements into _contentGrid as disabled impostors at their on-screen positions, then draws arrows
 * and text labels aimed at those impostors. show() disables the main view, records TutorialShown,
 * remembers the current view and prepares the library page. The action button fades that page out,
 * rebuilds the grid for the dashboard page and fades it back in. A second press closes the
 * tutorial. hide() restores the remembered view and re-enables the main view. Failures in each
 * stage are logged rather than thrown.
 */
using ToolboxCommon;
using Agent.UI;
using Agent.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Agent.Overlays
{
	public partial class TutorialOverlayPanel : OverlayPanel
	{
		/// <summary>
		/// Used for both the fade-out and the fade-in between pages.
		/// </summary>
		readonly static TimeSpan HIDE_ANIMATION_TIME = TimeSpan.FromMilliseconds(500);
		readonly TimeSpan ARROWS_SHOW_TIME = TimeSpan.FromMilliseconds(700);
		readonly TimeSpan TEXT_SHOW_TIME = TimeSpan.FromMilliseconds(500);
		/// <summary>
		/// Taken from the theme current at construction time and used for every arrow.
		/// </summary>
		readonly Brush _linesBrush = Theme.Current.ButtonBlueBorder;

		/// <summary>
		/// 0 on the library page. Each action click increments it: reaching 1 switches pages, and
		/// any later value closes.
		/// </summary>
		int _pageIndex;
		Style _textStyle;
		/// <summary>
		/// View restored by hide(). It becomes Dashboard once the dashboard page is shown, so
		/// closing leaves the user there.
		/// </summary>
		ToolViews _prevView;

		public TutorialOverlayPanel()
		{
			InitializeComponent();
			_textStyle = FindResource("Tutorial.TextBlocks") as Style;
			_pageIndex = 0;
		}

		internal override bool show()
		{
			base.show();
			GeneralPanel.enableMainView(false);
			App.Prefs.TutorialShown = 1;
			UpdateLayout();//apply new style before get coordinates
			_prevView = MainView.CurrentView;//remember prev view

			try
			{
				prepareLibraryTutorial();
			}
			catch (Exception e) { Logging.PTLog($"Failed to prepare Dashboard tutorial: {e}"); }

			// showLibraryTutorial reads the impostors that prepareLibraryView adds at Background
			// priority, so it runs after a 300 ms delay rather than at once.
			Utils.performActionAfterTimeout(300, () =>
			{
				try
				{
					showLibraryTutorial();
				}
				catch (Exception e) { Logging.PTLog($"Failed to show Dashboard tutorial: {e}"); }
			});
			return true;
		}

		internal override void proceed()
		{
			if (IsShown)
				return;
			base.proceed();
		}

		/// <summary>
		/// Returns the main view to _prevView, with a forced switch followed by an animated one,
		/// before marking the panel hidden.
		/// </summary>
		internal override void hide()
		{
			MainView.Instance.switchViewForce(_prevView);
			MainView.Instance.switchView(_prevView, null);//animate switching to previous view
			GeneralPanel.enableMainView(true);
			base.hide();
		}

		internal override OverlayPanels OverlayType
		{
			get { return OverlayPanels.TutorialView; }
		}

		private void actionBtnClicked(object sender, RoutedEventArgs evn)
		{
			//manage pages

			if (++_pageIndex == 1)
			{
				//hide canvas with grid with prev highlighed elements
				var anim = new DoubleAnimation(1, 0, new Duration(HIDE_ANIMATION_TIME));
				// The page contents are swapped only after the fade-out finishes.
				anim.Completed += (s, e) => { pageHideComplete(); };
				_contentGrid.BeginAnimation(OpacityProperty, anim);
			}
			else
				closeClicked();
		}

		private void pageHideComplete()
		{
			//remove highlighed elements
			_contentGrid.BeginAnimation(OpacityProperty, null);
			// Removes the library page's impostors, arrows and labels together.
			_contentGrid.Children.Clear();
			_actionBtn.Content = ToolboxCommon.Properties.Strings.gotIt;

			//show his grid with new highlighted elements
			try
			{
				prepareDashboardTutorial();
			}
			catch (Exception e) { Logging.PTLog($"Failed to prepare Library tutorial: {e}"); }

			var anim = new DoubleAnimation(0, 1, new Duration(HIDE_ANIMATION_TIME));
			anim.Completed += (s, e) =>
			{
				_contentGrid.BeginAnimation(OpacityProperty, null);//remove spetialy for possibility to touch events
				try
				{
					_prevView = ToolViews.Dashboard;
					showDashboardTutorial();//animate appearence of highlighed elements and lines
				}
				catch (Exception e1) { Logging.PTLog($"Failed to show Library tutorial: {e1}"); }
			};
			_contentGrid.BeginAnimation(OpacityProperty, anim);
		}

		internal override bool closeOverlayOnClick(object element)
		{
			return false;
		}

		/// <summary>
		/// Clones the first favourite tool's dashboard button as an ImagedButton with its original
		/// image and prefs button shown. No favourites means no tool impostor. The dashboard header
		/// is also cloned, checked and without underline.
		/// </summary>
		private void prepareDashboardTutorial()
		{
			MainView.Instance.switchViewForce(ToolViews.Dashboard);
			MainView.Instance.UpdateLayout();//apply new style before get coordinates

			//Fav tool hightlight:
			//  - clone and stlylize widget
			var tool = ToolsCenter.Favs.getTools().FirstOrDefault();
			if (tool != null)
			{
				var origin = DashboardView.Dash.getButton(tool);
				//use ImagedButton as impostor for hightlight of fav tool.
				var clone = new ImagedButton(tool, null, false);
				clone.UseOriginalImage = true;
				clone.showPrefsButton();
				setupImpostor(clone, origin);
			}

			//Dashboard button hightlight:
			//  - clone and stlylize widget
			var o = MainView.Instance._dashboardBtn;
			var cln = UIHelpers.cloneUIElement<MainViewHeader>(o);
			cln.IsChecked = true;
			cln.ShowUnderline = false;
			setupImpostor(cln, o);
		}

		/// <summary>
		/// Geometry example: an impostor at margin (100,50) sized 80x60 gives p0 (120,105), a
		/// quarter across and 5 above its bottom, then p1 (100,135) and p2 (140,165). The label
		/// starts at x 150 and is vertically centred on y 165.
		/// </summary>
		private void showDashboardTutorial()
		{
			//draw arrows (from left to right) + text with transparancy
			var btn = _contentGrid.Children.FirstOrDefault<ImagedButton>();
			if (btn != null)
			{
				var tr = new Rect(btn.Margin.Left, btn.Margin.Top, btn.ActualWidth, btn.ActualHeight);
				var p0 = new Point(tr.Left + tr.Width / 4, tr.Bottom - 5);
				var p1 = p0 + new Vector(-20, 30);
				var p2 = p1 + new Vector(40, 30);

				addArrow(p2, p1, p0, 10);

				var t = addTextLabel(Properties.Strings.tutorial_PopularTools, 200);
				// DesiredSize is valid here because addTextLabel already measured the block.
				t.Margin = new Thickness(p2.X + 10, p2.Y - t.DesiredSize.Height / 2, 0, 0);
			}

			var btn2 = _contentGrid.Children.FirstOrDefault<MainViewHeader>();
			if (btn2 != null)
			{
				var tr = new Rect(btn2.Margin.Left, btn2.Margin.Top, btn2.ActualWidth, btn2.ActualHeight);
				var p0 = new Point(tr.Right + 4, tr.Top + tr.Height / 2);
				var p1 = p0 + new Vector(10, 3);
				var p2 = p1 + new Vector(16, 4);

				addArrow(p2, p1, p0, 6, true);

				var t = addTextLabel(Properties.Strings.tutorial_Dashboard, 200);
				t.Margin = new Thickness(p2.X + 10, p2.Y - t.DesiredSize.Height / 2, 0, 0);
			}
			else
				Logging.PTLog("Failed to hightlight MainViewHeader element for Dashboard");
		}

		#region Library

		/// <summary>
		/// Forces the list layout and library view and clears the tag filter before layout is
		/// updated. prepareLibraryView is queued at Background priority, which WPF runs after
		/// pending layout and render work.
		/// </summary>
		private void prepareLibraryTutorial()
		{
			LibraryView.Instance.ActiveViewType = LibraryViewTypes.List;
			MainView.Instance.switchViewForce(ToolViews.Library);
			LibraryView.resetTagsFilter();
			MainView.Instance.UpdateLayout();//apply new state before get coordinates

			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(prepareLibraryView));
		}

		private void prepareLibraryView()
		{
			//Library widget hightlight:
			//  - use widget defined in prepareLibraryPage
			//  - stlylize it
			ToolWideButton origin = null;
			// Skips the first two list entries and takes the first whose tool has hidePrefsMenu
			// false.
			foreach (var item in LibraryView.ListController.Skip(2))
				if (!item.Tool.hidePrefsMenu)
				{
					origin = item;
					break;
				}
			if (origin != null)
			{
				LibraryView.scrollToButton(origin, origin.ActualHeight * 2);
				var clone = new ToolWideButton(origin.Tool, null);
				clone.IsSelected = true;
				setupImpostor(clone, origin);
				// Set after setupImpostor, overriding the Left alignment it applied, so the row
				// spans the grid.
				clone.HorizontalAlignment = HorizontalAlignment.Stretch;
			}

			//Tags widget hightlight:
			//  - find widget in Library view
			//  - clone and stlylize widget
			TagButton hb = null;
			// Picks the first tag button on a lower row than the first one, which shows how tags
			// wrap. It falls back to child 2 when there are at least three children.
			var origin0 = LibraryView.Instance._tagsPanel.Children.Count > 0 ? LibraryView.Instance._tagsPanel.Children[0].TranslatePoint(new Point(0, 0), LibraryView.Instance._tagsPanel) : new Point();
			foreach (var item in LibraryView.Instance._tagsPanel.Children)
			{
				var btn = item as TagButton;
				if (btn != null)
				{
					// Compares each button's top with the first button's top, both relative to the
					// tags panel.
					if (btn.TranslatePoint(new Point(0, 0), LibraryView.Instance._tagsPanel).Y > origin0.Y)
					{
						hb = btn;
						break;
					}
				}
			}

			if (hb == null && LibraryView.Instance._tagsPanel.Children.Count > 2)
			{
				hb = LibraryView.Instance._tagsPanel.Children[2] as TagButton;
			}

			if (hb != null)
			{
				var clnHb = UIHelpers.cloneUIElement<TagButton>(hb);
				clnHb.IsHighlighted = true;
				setupImpostor(clnHb, hb);
			}

			//Library button hightlight:
			//  - clone and stlylize widget
			var o = MainView.Instance._libraryBtn;
			var cln = UIHelpers.cloneUIElement<MainViewHeader>(o);
			cln.IsChecked = true;
			setupImpostor(cln, o);
		}

		private void showLibraryTutorial()
		{
			// Measures the impostors so the ActualWidth and ActualHeight values used below are
			// current.
			_contentGrid.UpdateLayout();


			//translate Library button pos to grid coordinates

			//library button tutorial
			MainViewHeader btn = _contentGrid.Children.FirstOrDefault<MainViewHeader>();
			if (btn != null)
			{
				// Example: a header at margin (20,10) sized 100x40 gives p2 (120,30), p1 (130,30)
				// and p0 (150,40). The label goes at x min(140,150)=140, y 54.
				var p2 = new Point(btn.Margin.Left + btn.ActualWidth, btn.Margin.Top + btn.ActualHeight / 2);
				var p1 = p2 + new Vector(10, 0);
				var p0 = p1 + new Vector(20, 10);

				addArrow(p0, p1, p2, 6, true);
				addTextLabel(Properties.Strings.tutorial_AllTools, 200, Math.Min(140, p0.X), p0.Y + 14);
			}
			else
				Logging.PTLog("Failed to hightlight MainViewHeader element for Library");


			var tagBtn = _contentGrid.Children.FirstOrDefault<TagButton>();
			if (tagBtn != null)
			{
				var p2 = new Point(tagBtn.Margin.Left + tagBtn.ActualWidth / 3, tagBtn.Margin.Top + tagBtn.ActualHeight + 4);
				var p1 = p2 + new Vector(-6, 10);
				var p0 = p1 + new Vector(-8, 10);

				addArrow(p0, p1, p2, 8, true);
				addTextLabel(Properties.Strings.tutorial_Tags, 200, 20, p0.Y + 4);
			}
			else
				Logging.PTLog("Failed to find TagButton element for Library");

			//Tool tutorial
			var toolBtn = _contentGrid.Children.FirstOrDefault<ToolWideButton>();
			if (toolBtn != null)
			{
				toolBtn.UpdateLayout();
				// Finds the named prefs button inside the cloned row's visual tree, then its
				// label. The arrow tip sits 4 px above and left of that label.
				var prefsBtn = searchForChild<Button>(toolBtn, "_prefsButton");
				var lbl = searchForChild<TextBlock>(prefsBtn, "_label");
				Point p;
				if (getRelativePoint(lbl, new Point(-4, -4), out p))
				{
					var p2 = p;
					var p1 = p2 + new Vector(-30, -20);
					var p0 = p1 + new Vector(0, -30);

					addArrow(p0, p1, p2, 10);
					var t = addTextLabel(Properties.Strings.tutorial_Prefs, 200);
					var ts = t.DesiredSize;
					// Centres the label on p0 but clamps its x so its right edge stays 20 px
					// inside the grid.
					t.Margin = new Thickness(Math.Min(p0.X - ts.Width / 2, _contentGrid.ActualWidth - 20 - ts.Width), p0.Y - 4 - ts.Height, 0, 0);
				}

				var toChk = searchForChild<CheckBox>(toolBtn, "_isInDashButton");
				lbl = searchForChild<TextBlock>(toChk, "_label");
				if (getRelativePoint(lbl, new Point(lbl.ActualWidth / 2 + 2, lbl.ActualHeight + 6), out p))
				{
					var p2 = p;
					var p1 = p2 + new Vector(10, 20);
					var p0 = p1 + new Vector(-20, 30);

					addArrow(p0, p1, p2, 10);
					var t = addTextLabel(Properties.Strings.tutorial_Add, 200);
					var ts = t.DesiredSize;
					t.Margin = new Thickness(p0.X - ts.Width - 10, p0.Y - ts.Height / 2, 0, 0);
				}
			}
			else
				Logging.PTLog("Failed to find TagButton element for Library");
		}

		/// <summary>
		/// Converts through screen coordinates into _contentGrid space. Returns false with (0,0)
		/// when the element has no presentation source or the conversion throws.
		/// </summary>
		private bool getRelativePoint(Visual content, Point pt, out Point result)
		{
			try
			{
				var ps = PresentationSource.FromVisual(content);
				if (ps != null)
				{
					pt = content.PointToScreen(pt);
					result = _contentGrid.PointFromScreen(pt);
					return true;
				}
			}
			catch (Exception e)
			{
				Logging.PTLog($"Failed to get position for {content?.GetType()}: {e}");
			}
			result = new Point();
			return false;
		}

		/// <summary>
		/// Depth-first search with an explicit stack, starting with root itself. Returns the first
		/// element of type T with the given Name, or null. Children that are not FrameworkElements
		/// are skipped along with their subtrees.
		/// </summary>
		private T searchForChild<T>(FrameworkElement root, string name) where T : FrameworkElement
		{
			Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
			stack.Push(root);
			while (stack.Count > 0)
			{
				var fe = stack.Pop();
				var child = fe as T;
				if (child != null && child.Name == name)
					return child;
				int count = VisualTreeHelper.GetChildrenCount(fe);
				for (int i = 0; i < count; ++i)
				{
					var child0 = VisualTreeHelper.GetChild(fe, i) as FrameworkElement;
					if (child0 != null)
						stack.Push(child0);
				}
			}
			return null;
		}

		#endregion

		private TextBlock addTextLabel(string txt, int maxWidth, double x = 0, double y = 0)
		{
			var t = new TextBlock() { Style = _textStyle, Text = txt, MaxWidth = maxWidth };
			_contentGrid.Children.Add(t);
			// Measuring with unlimited space fills DesiredSize, which callers use to position the
			// label before the next layout pass.
			t.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
			t.Margin = new Thickness(x, y, 0, 0);
			UIHelpers.fadeInOutText(t, TEXT_SHOW_TIME);
			return t;
		}

		private void addArrow(Point p0, Point p1, Point p2, double capSize, bool smallStartDash = false)
		{
			// Both styles share width 2 and angle 45. smallStartDash only changes the last two
			// drawArrow arguments from 4,5 to 3,3.
			if (smallStartDash)
				UIHelpers.drawArrow(_contentGrid, p0, p1, p2, ARROWS_SHOW_TIME, _linesBrush, 2, capSize, 45, 3, 3);
			else
				UIHelpers.drawArrow(_contentGrid, p0, p1, p2, ARROWS_SHOW_TIME, _linesBrush, 2, capSize, 45, 4, 5);
		}

		/// <summary>
		/// The clone is added only if the original's position can be resolved. Top-left alignment
		/// plus the margin then places it over the original.
		/// </summary>
		private void setupImpostor(FrameworkElement clone, FrameworkElement origin)
		{
			clone.VerticalAlignment = VerticalAlignment.Top;
			clone.HorizontalAlignment = HorizontalAlignment.Left;
			clone.IsEnabled = false;

			Point p;
			if (getRelativePoint(origin, new Point(), out p))
			{
				_contentGrid.Children.Add(clone);
				clone.Margin = new Thickness(p.X, p.Y, 0, 0);
			}
		}
	}
}
