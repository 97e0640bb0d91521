/*
 * Hosts the suggestions ListView and fills it with a SuggestionsSource built from conversions that
 * match the typed unit text or, in result mode, from conversions for the input unit. When the
 * filter text is unchanged, updateList only pushes the new input value into the conversions. The
 * control also wraps selection so MainPanel is notified unless this is suppressed, tracks the
 * mouse to tell real movement from jitter, and keeps an ItemAdorner in its adorner layer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ToolboxCommon;
using System.Windows.Input;
using System.Windows.Threading;

namespace UnitConverter.Controls
{
    public partial class SuggestionsList: UserControl
    {
    	ItemAdorner _adorner;
    	bool _suppressSelectEvent;

	    internal double InputValue { get; private set; } = double.NaN;
		internal List<Conversion> Conversions { get; private set; } = new List<Conversion>();
	    /// <summary>
	    /// MinValue coordinates stand for no position, so the first isMouseMoved check after a
	    /// reset reports movement.
	    /// </summary>
	    internal Point LastMousePos { get; set; } = new Point(double.MinValue, double.MinValue);

		public SuggestionsList()
		{
			InitializeComponent();
        	_adorner = new ItemAdorner(this);
		}
		public double ItemsIndent
		{
			get { return (double)GetValue(ItemsIndentProp); }
			set { SetValue(ItemsIndentProp, value); }
		}
		public double ItemsWidth
		{
			get { return (double)GetValue(ItemsWidthProp); }
			set { SetValue(ItemsWidthProp, value); }
		}
		public static DependencyProperty ItemsIndentProp = DependencyProperty.Register("ItemsIndent", typeof(double), typeof(SuggestionsList));
		public static DependencyProperty ItemsWidthProp = DependencyProperty.Register("ItemsWidth", typeof(double), typeof(SuggestionsList));
		internal double Indent {
			get { return ItemsIndent; }
			set { updateIndents(value); }
		}
		internal void updateIndents(double value)
		{
			ItemsIndent = value;
			// The width is whatever remains after the indent; for example, a width of 300 with an
			// indent of 40 gives 260.
			ItemsWidth = ActualWidth - ItemsIndent;
			Dispatcher.Invoke(() => _adorner.refresh(), DispatcherPriority.Render);
		}

	    internal string FilterText { get; private set; }
	    internal SuggestionsSource Source {
	    	get { return _list.ItemsSource as SuggestionsSource; }
	    	private set { _list.ItemsSource = value; }
	    }
		internal bool isMouseMoved()
		{
			// Movement counts only beyond 5 units from LastMousePos; for example, 3 right and 4
			// down is exactly 5 and does not count.
			return (Mouse.GetPosition(this) - LastMousePos).Length > 5;
		}
		internal void resetMousePos(bool toCurrent = false)
		{
			LastMousePos = toCurrent ? Mouse.GetPosition(this) : new Point(double.MinValue, double.MinValue);
		}
		internal bool updateList(string unitText, double newValue)
		{
			// A changed filter rebuilds the conversions and the items from scratch and returns
			// true; an unchanged filter only refreshes values and returns false.
			if (FilterText != unitText)
			{
				FilterText = unitText;
				InputValue = newValue;
				var convs = Units.getConversionsByPattern(newValue, unitText);
				convs = Units.sortUnits(convs, String.IsNullOrEmpty(unitText));

				Conversions = convs;
				createItems();
				return true;
			}
			//filter wasn't changed, update all values
			InputValue = newValue;
			var source = _list.ItemsSource as SuggestionsSource;
			if (source != null)
			{
				foreach (var conv in source.Data)
					conv.ValueFrom = InputValue;
				// Every conversion gets the new input value, but only visuals that are already
				// cached are told to redraw.
				source.executeForCachedVisuals(x => x.updateValue());
			}
			return false;
		}
		internal bool updateResultList(string unitText)
		{
			FilterText = unitText;

			var convs = Units.getConversionsForUnit(MainPanel.InputBox.Value, MainPanel.InputBox.Unit, unitText);
			convs = Units.sortUnits(convs, false);
			Conversions = convs;
			createItems();
			return true;
		}
		void createItems()
		{
			// Clearing the selection and scrolling to the top before the swap starts the new list
			// unselected; recording the mouse position stops later isMouseMoved checks from
			// treating the pointer's current spot as movement.
			_list.SelectedIndex = -1;
			if (_list.Items.Count > 0)
				_list.ScrollIntoView(_list.Items[0]);
			LastMousePos = Mouse.GetPosition(this);
			_list.ItemsSource = new SuggestionsSource(Conversions);
		}
		internal void clear()
		{
			Conversions.Clear();
			_list.ItemsSource = null;
			FilterText = null;
		}
		internal void reset()
		{
			// Nulling FilterText makes the next updateList rebuild, even when the unit text is
			// unchanged.
			FilterText = null;
			InputValue = double.NaN;
		}

		internal void selectItem(SuggestionItem item, bool suppressEvent)
		{
			// The flag is set only for the duration of the assignment, so the synchronously raised
			// listSelectionChanged skips notifying MainPanel.
			_suppressSelectEvent = suppressEvent;
			SelectedItem = item;
			_suppressSelectEvent = false;
			_list.ScrollIntoView(SelectedItem);
		}
		internal SuggestionItem SelectedItem
		{
			get { return _list.SelectedItem as SuggestionItem; }
			set { _list.SelectedItem = value; }
		}
		void listSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!_suppressSelectEvent)
				MainPanel.Instance.onSuggestionsSelChanged(SelectedItem);
		}

		internal void scrollIntoView(SuggestionItem selectedItem)
		{
			_list.ScrollIntoView(selectedItem);
		}

		internal SuggestionItem getFirstItem()
		{
			if (Source != null)
			{
				for (int k = 0; k < Source.Count; k++)
				{
					var item = Source[k];
					if (!item.IsGroup)
						return item;
				}
			}
			return null;
		}
		internal void hideAdorner()
		{
			(_adorner.Parent as AdornerLayer)?.Remove(_adorner);
		}
		internal void showAdorner()
		{
			var layer = AdornerLayer.GetAdornerLayer(this);
			if (layer != null)
			{
				// The adorner is moved only when it sits in another layer, which avoids adding it
				// twice; showing it also clears the current item, so nothing is drawn until
				// updateAdorner is called.
				if (_adorner.Parent != layer)
				{
					(_adorner.Parent as AdornerLayer)?.Remove(_adorner);
					layer.Add(_adorner);
				}
				updateAdorner(null);
			}
		}
		internal void updateAdorner(SuggestionItem item)
		{
			_adorner.update(item);
		}
    }
}
