/*
 * A ListView item that turns the text of every TextBlock in its content white while it is selected
 * and either it or its parent list view has focus, and puts the old brushes back otherwise. On the
 * first switch to white, it walks the content's visual tree and records each TextBlock with its
 * current Foreground brush. Later switches reuse that record. The selection and focus handlers
 * choose between the two states.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FindDuplicates
{
	public class ColorizedListViewItem : ListViewItem
	{
		internal class TextBlocksList : List< KeyValuePair<TextBlock, Brush> > {};

		/// <summary>
		/// Stays null until toSelectedColor first runs, so restoreColors does nothing before then.
		/// After that it pairs each TextBlock with the brush it had at that moment.
		/// </summary>
		private TextBlocksList _colorizedTexts = null;

		public ColorizedListViewItem()
		{
			Selected += onItemSelected;
			Unselected += onItemUnselected;
			GotFocus += onGotFocus;
			LostFocus += onLostFocus;
		}
			
		/// <summary>
		/// Returns null here; onItemSelected reads IsFocused on the result whenever the item itself
		/// is not focused.
		/// </summary>
		virtual internal ListView getParent()
		{
			return null;
		}

		private void onLostFocus(object sender, RoutedEventArgs e)
		{
			if (IsSelected) 
			   restoreColors();
		}

		private void onGotFocus(object sender, RoutedEventArgs e)
		{
			if (IsSelected)
				toSelectedColor();
		}


		/// <summary>
		/// Walks the tree depth first and yields a TextBlock before its descendants, so TextBlocks
		/// nested inside other TextBlocks are included too.
		/// </summary>
		protected IEnumerable<TextBlock> findControls(DependencyObject depObj)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); ++i)
			{
				DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
				if (child != null && child is TextBlock)
					yield return child as TextBlock;

				foreach (TextBlock childOfChild in findControls(child))
					yield return childOfChild;
			}
		}

		private void onItemSelected(object sender, RoutedEventArgs e)
		{
			if (IsFocused || this.getParent().IsFocused)
				toSelectedColor();
			else
				restoreColors();
		}

		private void onItemUnselected(object sender, RoutedEventArgs e)
		{
			restoreColors();
		}

		internal void restoreColors()
		{
			if (_colorizedTexts != null)
				foreach (KeyValuePair<TextBlock, Brush> kv in _colorizedTexts)
					kv.Key.Foreground = kv.Value;
		}

		internal void toSelectedColor()
		{
			if (_colorizedTexts == null)
			{
				_colorizedTexts = new TextBlocksList();
				foreach (TextBlock txtBlock in getTextBlocks())
					_colorizedTexts.Add(new KeyValuePair<TextBlock, Brush>(txtBlock, txtBlock.Foreground));
			}
			foreach (KeyValuePair<TextBlock, Brush> kv in _colorizedTexts)
				kv.Key.Foreground = Brushes.White;
		}

		protected List<TextBlock> getTextBlocks()
		{
			var content = this.Content as DependencyObject;
			if (content == null)
				return new List<TextBlock>();
			return new List<TextBlock>(findControls(content));
		}
	}
}
