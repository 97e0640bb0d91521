/*
 * A WPF user control that shows a titled, scrollable stack panel of file items with action,
 * add-item and clear-all buttons. Most button, mouse and drag events are not handled here. They
 * are relayed to the host through Action events, and the host drives drag-and-drop reordering by
 * calling Sort with the target index it computes. The host fills the items through FilesPanel,
 * obtains paths from OpenFiles, and can toggle the clear-all button. The only state kept locally
 * is the last seen vertical scroll bar visibility, used to resize the header title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace ToolboxCommon
{
	public partial class DropList : UserControl
	{
		public static readonly DependencyProperty ActionButtonProp = DependencyProperty.Register("ActionButton", typeof(string), typeof(DropList), new UIPropertyMetadata(string.Empty));
		public static readonly DependencyProperty NewItemHeaderProp = DependencyProperty.Register("NewItemHeader", typeof(string), typeof(DropList), new UIPropertyMetadata(string.Empty));
		public static readonly DependencyProperty ShowActionButtonProp = DependencyProperty.Register("ShowActionButton", typeof(Visibility), typeof(DropList), new UIPropertyMetadata(Visibility.Visible));
		public static readonly DependencyProperty ShowTitleButtonProp = DependencyProperty.Register("ShowTitleButton", typeof(Visibility), typeof(DropList), new UIPropertyMetadata(Visibility.Visible));
		public static readonly DependencyProperty ShowClearAllButtonProp = DependencyProperty.Register("ShowClearAllButton", typeof(Visibility), typeof(DropList), new UIPropertyMetadata(Visibility.Visible));
		public static readonly DependencyProperty HeaderTitleProp = DependencyProperty.Register("HeaderTitle", typeof(string), typeof(DropList), new UIPropertyMetadata(string.Empty));
		/// <summary>
		/// The default height of 197 also sets the header title width in
		/// scrollViewMainScrollChanged.
		/// </summary>
		public static readonly DependencyProperty FilesHeightProp = DependencyProperty.Register("FilesHeight", typeof(int), typeof(DropList), new UIPropertyMetadata(197));

		private const int FILES_MARGIN = 7;
		/// <summary>
		/// Caches the last computed scroll bar visibility so the header width is recomputed only
		/// when it changes. It starts as Hidden, so the first change to Visible triggers a resize.
		/// </summary>
		private Visibility verticalScrollBarVisibility = Visibility.Hidden;

		public DropList()
		{
			InitializeComponent();
			// Making the control its own DataContext lets bindings with no explicit source read
			// the dependency properties above.
			this.DataContext = this;
		}

		public string ActionButton
		{
			get { return (string)GetValue(DropList.ActionButtonProp); }
			set { SetValue(DropList.ActionButtonProp, value); }
		}

		public string NewItemHeader
		{
			get { return (string)GetValue(DropList.NewItemHeaderProp); }
			set { SetValue(DropList.NewItemHeaderProp, value); }
		}

		public Visibility ShowTitleButton
		{
			get { return (Visibility)GetValue(DropList.ShowTitleButtonProp); }
			set { SetValue(DropList.ShowTitleButtonProp, value); }
		}

		public Visibility ShowActionButton
		{
			get { return (Visibility)GetValue(DropList.ShowActionButtonProp); }
			set { SetValue(DropList.ShowActionButtonProp, value); }
		}

		public Visibility ShowClearAllButton
		{
			get { return (Visibility)GetValue(DropList.ShowClearAllButtonProp); }
			set { SetValue(DropList.ShowClearAllButtonProp, value); }
		}

		public string HeaderTitle
		{
			get { return (string)GetValue(DropList.HeaderTitleProp); }
			set { SetValue(DropList.HeaderTitleProp, value); }
		}

		public int FilesHeight
		{
			get { return (int)GetValue(DropList.FilesHeightProp); }
			set { SetValue(DropList.FilesHeightProp, value); }
		}

		/// <summary>
		/// Each of these events is raised only if a handler is attached; otherwise the click or
		/// mouse event is dropped.
		/// </summary>
		public event Action ActionButtonClicked;
		public event Action AddNewItemClicked;
		public event Action ClearAllClicked;
		public event Action<UIElement> DropUIElement;

		//used for dragging and dropping
		public event Action<MouseEventArgs> SpPreviewMouse;
		public event Action<MouseEventArgs> SPPreviewMouseLeftButtonDown;
		public event Action<MouseEventArgs> SPPreviewMouseLeftButtonUp;
		public event Action<DragEventArgs> SPDragEnter;

		/// <summary>
		/// These expose the named XAML elements so the host can add and inspect items and change
		/// layout.
		/// </summary>
		public StackPanel FilesPanel
		{
			get { return filesPanel; }
		}

		public Grid LaunchGrid
		{
			get { return launchGrid; }
		}

		public ScrollViewer ScrollViewMain
		{
			get { return scrollViewMain; }
		}

		private void scrollViewMainScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// With the default FilesHeight of 197, the width is 204. When the scroll bar appears,
			// the system scroll bar width is subtracted, for example 204 - 17 = 187 if that width
			// is 17.
			int headerTitleWidth = FilesHeight + FILES_MARGIN;
			ScrollViewer view = sender as ScrollViewer;

			if (verticalScrollBarVisibility != view.ComputedVerticalScrollBarVisibility)
			{
				verticalScrollBarVisibility = view.ComputedVerticalScrollBarVisibility;

				if (verticalScrollBarVisibility == Visibility.Visible)
				{//the scroll bar is shown
					headerTitleTxt.Width = headerTitleWidth - SystemParameters.VerticalScrollBarWidth;
				}
				else
				{//the scroll bar is hidden
					headerTitleTxt.Width = headerTitleWidth;
				}
			}
		}

		private void btnActionClick(object sender, RoutedEventArgs e)
		{
			if (ActionButtonClicked != null)
				ActionButtonClicked();
		}

		private void onFilesPanelDragEnter(object sender, DragEventArgs e)
		{
			if (SPDragEnter != null)
				SPDragEnter(e);
		}

		private void onFilesPanelDrop(object sender, DragEventArgs e)
		{
			// Only drops carrying data in the "UIElement" format are forwarded, and the handler
			// receives e.Source rather than the dragged data object.
			if (e.Data.GetDataPresent("UIElement"))
			{
				if (DropUIElement != null)
					DropUIElement(e.Source as UIElement);
			}
		}

		/// <summary>
		/// Moves realDragSource so it lands just before the element now at dropTargetIndex; -1
		/// means no move and Count means the end. Removing an element that sits before the target
		/// shifts later indices down by one, hence the insert at dropTargetIndex - 1. For example,
		/// with [A,B,C,D], moving A to index 3 gives [B,C,D] after removal, then insert at 2 gives
		/// [B,C,A,D].
		/// </summary>
		public void Sort(UIElement realDragSource, int dropTargetIndex)
		{
			if (dropTargetIndex != -1)
			{//dragSource separate with dropElement
				if (dropTargetIndex == filesPanel.Children.Count)
				{
					filesPanel.Children.Remove(realDragSource);
					filesPanel.Children.Add(realDragSource);
				}
				else
				{
					if (filesPanel.Children.IndexOf(realDragSource) < dropTargetIndex)
					{
						filesPanel.Children.Remove(realDragSource);
						filesPanel.Children.Insert(dropTargetIndex - 1, realDragSource);
					}
					else
					{
						filesPanel.Children.Remove(realDragSource);
						filesPanel.Children.Insert(dropTargetIndex, realDragSource);
					}
				}
			}
		}

		private void clearAllClick(object sender, RoutedEventArgs e)
		{
			// The items are cleared and the launch grid is hidden before the host is notified, so
			// handlers already see the empty state.
			filesPanel.Children.Clear();
			launchGrid.Visibility = Visibility.Collapsed;

			if (ClearAllClicked != null)
				ClearAllClicked();
		}

		public string[] OpenFiles()
		{
			// The dialog allows several files to be selected.
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Multiselect = true;

			// ShowDialog returns a nullable bool, so cancel and a null result both fall through to
			// return null. The panels are made visible only when files were chosen.
			if (dlg.ShowDialog() == true)
			{
				filesPanel.Visibility = Visibility.Visible;
				launchGrid.Visibility = Visibility.Visible;
				return dlg.FileNames;
			}

			return null;
		}

		private void filesPanelPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (SPPreviewMouseLeftButtonDown != null)
				SPPreviewMouseLeftButtonDown(e);
		}

		private void filesPanelPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (SPPreviewMouseLeftButtonUp != null)
				SPPreviewMouseLeftButtonUp(e);
		}

		private void filesPanelPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (SpPreviewMouse != null)
				SpPreviewMouse(e);
		}

		private void addTitleClick(object sender, RoutedEventArgs e)
		{
			if (AddNewItemClicked != null)
				AddNewItemClicked();
		}

		/// <summary>
		/// Lets the host enable the clear-all button only when there is something to clear.
		/// </summary>
		public void enableDisableClearAll(bool isEnabled)
		{
			clearAllBtn.IsEnabled = isEnabled;
		}
	}
}
