/*
 * Shows one tool as a WPF button with its image, label, status circle, a fading preferences button
 * and, when asked, a dashboard checkbox. The button registers as a dependent of its ToolInfo, so
 * updateToolInfo refreshes only the visuals whose flags are set and then passes the update on to
 * the controller. Mouse handlers control the preferences button and turn a press-and-move past the
 * system drag distance into an icon drag. detach unregisters from the tool and clears Tool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using ToolboxCommon.License;

namespace Agent.UI
{
	public partial class ImagedButton : InPanelButton, IToolDependent
	{
		internal const double FULL_BUTTON_HEIGHT = 121.0;

		internal static TimeSpan ANIMATION_TIME = TimeSpan.FromMilliseconds(400.0);

		private static Duration PREFS_BTN_SHOW_DURATION = new Duration(TimeSpan.FromMilliseconds(100.0));

		internal ToolsButtonsController _controller;

		/// <summary>
		/// Press position recorded on left-button down; null means no drag can start, and it is
		/// cleared on button up, after a drag starts, or when a window drag or resize is running.
		/// </summary>
		private Point? _dragPoint;

		private bool _useOriginalImage;

		private bool _alwaysHideCircle;

		internal CheckBox IsInDashButton
		{
			get;
			private set;
		}

		internal event Action<ImagedButton> IsInDashClick;

		private ImagedButton()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The private constructor loads the XAML content first, so _contentGrid exists before the
		/// checkbox is added; the checkbox is built only when withToDashButton is true, and
		/// updateControlsState gives it its first checked state.
		/// </summary>
		internal ImagedButton(ToolInfo ti, ToolsButtonsController controller, bool withToDashButton = false)
			: this()
		{
			Tool = ti;
			_controller = controller;
			ti.addDependent(this);
			if (withToDashButton)
			{
				Style style = FindResource("ImagedButton.IsInDashButton") as Style;
				IsInDashButton = new CheckBox
				{
					Style = style
				};
				_contentGrid.Children.Add(IsInDashButton);
				IsInDashButton.Click += delegate
				{
					this.IsInDashClick?.Invoke(this);
				};
				updateControlsState();
			}
		}

		/// <summary>
		/// Runs a scale animation over a ControlImpostor of the content grid while the control is
		/// disabled and both inner buttons are hidden.
		/// </summary>
		internal void animateShow()
		{
			ControlImpostor root = new ControlImpostor(_contentGrid);
			ScaleAnimator anim = new ScaleAnimator(root);
			_parentBtn.Visibility = (_prefsButton.Visibility = Visibility.Hidden);
			_contentGrid.Children.Add(anim);
			base.IsEnabled = false;
			anim.Complete += delegate
			{
				_contentGrid.Children.Remove(anim);
				_parentBtn.Visibility = Visibility.Visible;
				// The preferences button is not restored here, so mouse enter is replayed to show
				// it if the pointer is already over the control.
				if (base.IsMouseOver)
				{
					onMouseEnter(this, null);
				}
				base.IsEnabled = true;
			};
			anim.animate(ScaleAnimator.Direction.Increase, ANIMATION_TIME, overshoot: true);
		}

		private void onMouseLeave(object sender, MouseEventArgs e)
		{
			_prefsButton.Visibility = Visibility.Collapsed;
			if (IsInDashButton != null)
			{
				updateControlsState();
			}
		}

		private void onMouseEnter(object sender, MouseEventArgs e)
		{
			if (Tool == null)
			{
				return;
			}
			if (!Tool.hidePrefsMenu)
			{
				_prefsButton.Visibility = Visibility.Visible;
				// Fades the preferences button from 0 to 0.5 opacity over 100 ms.
				DoubleAnimation animation = new DoubleAnimation(0.0, 0.5, PREFS_BTN_SHOW_DURATION);
				_prefsButton.BeginAnimation(OpacityProperty, animation);
			}
			if (IsInDashButton != null)
			{
				updateControlsState();
			}
		}

		internal void showPrefsButton()
		{
			if (Tool != null && !Tool.hidePrefsMenu)
			{
				_prefsButton.Visibility = Visibility.Visible;
			}
		}

		public override ImageSource Image
		{
			get
			{
				return _image.Source;
			}
			set
			{
				_image.Source = value;
			}
		}

		internal Image ImageControl => _image;

		public override string LabelText
		{
			get
			{
				return _label.Text;
			}
			set
			{
				_label.Text = value;
			}
		}

		public bool UseOriginalImage
		{
			get
			{
				return _useOriginalImage;
			}
			set
			{
				// Only a real change swaps the image, so setting the same value does nothing.
				if (_useOriginalImage != value)
				{
					_useOriginalImage = value;
					if (_useOriginalImage)
					{
						Image = Tool.ImageOriginal;
					}
					else
					{
						Image = Tool.Image;
					}
				}
			}
		}

		internal bool AlwaysHideCircle
		{
			get
			{
				return _alwaysHideCircle;
			}
			set
			{
				_alwaysHideCircle = value;
				// Setting false does not show the circle again; it returns only on the next update
				// that carries ToolState.
				if (_alwaysHideCircle)
				{
					CircleVisible = false;
				}
			}
		}

		internal bool CircleVisible
		{
			get
			{
				// IsVisible is also false when an ancestor is hidden, so this can differ from the
				// value last set.
				return _ellipse.IsVisible;
			}
			private set
			{
				_ellipse.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
			}
		}

		internal ToolInfo Tool
		{
			get;
			private set;
		}

		public override IInfoItem ContentItem => Tool;

		internal override void detach()
		{
			if (Tool != null)
			{
				Tool.removeDependent(this);
				Tool = null;
			}
		}

		private void parentBtnClick(object sender, RoutedEventArgs e)
		{
			_controller?.buttonClick(Tool);
		}

		public Brush EllipseBrush
		{
			get
			{
				return _ellipse.Fill;
			}
			set
			{
				_ellipse.Fill = (_ellipse.Stroke = value);
			}
		}

		private void prefsButtonClick(object sender, RoutedEventArgs e)
		{
			ToolsUtils.showToolPrefs(Tool);
		}

		private void prefsButtonMouseEnter(object sender, MouseEventArgs e)
		{
			// Passing null removes the running fade so the local Opacity takes effect: 1.0 while
			// hovered, back to 0.5 on leave.
			_prefsButton.BeginAnimation(OpacityProperty, null);
			_prefsButton.Opacity = 1.0;
		}

		private void prefsButtonMouseLeave(object sender, MouseEventArgs e)
		{
			_prefsButton.BeginAnimation(OpacityProperty, null);
			_prefsButton.Opacity = 0.5;
		}

		/// <summary>
		/// Each flag in props gates one refresh; for example, props holding only ToolName changes
		/// the label, and the license opacity is recomputed on every call.
		/// </summary>
		public void updateToolInfo(ToolInfo tool, ToolsProperties props)
		{
			if ((props & ToolsProperties.ToolName) != 0)
			{
				LabelText = tool.toolName;
			}
			if ((props & ToolsProperties.Description) != 0)
			{
				base.ToolTip = tool.description;
			}
			if (props.HasFlag(ToolsProperties.Image))
			{
				if (_useOriginalImage)
				{
					Image = Tool.ImageOriginal;
				}
				else
				{
					Image = Tool.Image;
				}
			}
			if (_alwaysHideCircle)
			{
				CircleVisible = false;
			}
			else if (props.HasFlag(ToolsProperties.ToolState))
			{
				CircleVisible = tool.IsActive;
			}
			updateLicenseState();
			_controller?.onToolUpdated(this, props);
		}

		public void updateLicenseState()
		{
			bool isNonMatching = false;
			if (LicenseManager.License.getLicenseStatus() == LicenseStatus.Activated)
			{
				// Only an Activated license can dim the button: a tool lacking License16 drops to
				// 0.3 opacity, while any other status leaves it at 1.0.
				isNonMatching = !Tool.licenseApplyInfo.HasFlag(LicenseApplyInfoFlags.License16);
			}
			Opacity = (isNonMatching ? 0.3 : 1.0);
		}

		private void parentBtnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			ContextMenu = _controller?.showContextMenu(Tool);
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);
			// A press during a window drag or resize does not arm an icon drag.
			if (DragWindow.InDrag || MainWindow.InResize)
			{
				_dragPoint = null;
			}
			else
			{
				_dragPoint = e.GetPosition(this);
			}
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);
			if (!DragWindow.InDrag && !MainWindow.InResize && _dragPoint.HasValue)
			{
				Point endPoint = e.GetPosition(this);
				// Either axis alone is enough; pressing at (10,10) and moving to (10,15) starts a
				// drag when the minimum vertical distance is 4.
				if (Math.Abs(endPoint.X - _dragPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(endPoint.Y - _dragPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					DragWindow.startIconDrag(Tool, _dragPoint.Value);
					// Clearing the point means one press starts at most one drag.
					_dragPoint = null;
				}
			}
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);
			_dragPoint = null;
		}

		internal override void updateControlsState()
		{
			base.updateControlsState();
			if (IsInDashButton != null)
			{
				bool hasTool = ToolsCenter.Favs.hasTool(Tool);
				IsInDashButton.ToolTip = (hasTool ? Agent.Properties.Strings.mainView_removeFromDashboard : Agent.Properties.Strings.mainView_addToDashboard);
				// While hovered, the checkbox shows true or false for dashboard membership; when
				// not hovered, a non-member shows null (indeterminate) instead of false.
				if (base.IsMouseOver)
				{
					IsInDashButton.IsChecked = hasTool;
				}
				else if (hasTool)
				{
					IsInDashButton.IsChecked = true;
				}
				else
				{
					IsInDashButton.IsChecked = null;
				}
			}
		}
	}
}
