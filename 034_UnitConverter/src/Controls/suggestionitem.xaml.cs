/*
 * Shows one row of the suggestions list: either a group title for a ConversionGroup, or a
 * conversion with source unit, converted value and target unit, plus favorite and copy buttons.
 * The constructor picks the layout from the group check and the usage mode. updateValue rewrites
 * the value text only when the conversion's value or the empty-input state has changed. Mouse
 * handlers are attached to whichever ListViewItem hosts the control and pass highlight and
 * selection on to MainPanel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon;

namespace UnitConverter.Controls
{
    public partial class SuggestionItem: UserControl
    {
        internal Conversion Conv { get; private set; }
        internal bool IsGroup { get; private set; }

        /// <summary>
        /// These remember what the text blocks were last built from, so updateValue can skip
        /// rewriting when nothing has changed.
        /// </summary>
        double _lastValue;
        bool _forEmpty;
        ListBoxItem _parentItem;

        public SuggestionItem()
        {
            InitializeComponent();
            applyFont();
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == FontSizeProperty)
            {
                // The null check guards against calls that arrive before InitializeComponent has
                // connected the named elements.
                if (unitFullname != null)
                    applyFont();
            }
        }
        void applyFont()
        {
            // The full unit name is drawn at four fifths of the control's font size; for example,
            // 15 gives 12.
            unitFullname.FontSize = FontSize * 4 / 5;
        }

        internal SuggestionItem(Conversion conv, ControlUsages usage): this()
        {
	        Conv = conv;
            var grConv = conv as ConversionGroup;
            if (grConv != null)
            {
                IsGroup = true;
                _normalPanel.Visibility = Visibility.Collapsed;
                _groupTitle.Visibility = Visibility.Visible;
                _groupTitle.Text = grConv.Name;
            }
            else
            {
		        // Input mode keeps the source unit block and shows the source full name; result
		        // mode collapses the source unit and eq blocks and shows the target full name.
		        switch (usage)
		        {
		        case ControlUsages.ForInputValue:
			        makeInUnit(MainPanel.InputBox.ValueBox.Text == "" && MainPanel.InputBox.UnitBox.Text == "");
			        unitFullname.Text = Conv.UnitFrom.Name;
			        break;
		        case ControlUsages.ForResult:
			        inUnitBlock.Visibility = Visibility.Collapsed;
			        eqBlock.Visibility = Visibility.Collapsed;
			        unitFullname.Text = Conv.UnitTo.Name;
			        break;
		        }
		        if (Favorites.contains(Conv.UnitFrom, Conv.UnitTo))
		        {
                    favBtn.Visibility = Visibility.Visible;
                    favBtn.IsChecked = true;
                }
		        // Seeding _lastValue and then forcing the update makes sure the value text is
		        // written once, even though the value has not changed.
		        _lastValue = Conv.Value;
		        updateValue(force: true);
            }
        }
        void makeInUnit(bool forEmpty)
        {
	        // When both input boxes are empty, the source reads as "1 " followed by the symbol,
	        // because no value has been typed.
	        if (forEmpty)
		        inUnitBlock.Text = "1 " + Conv.UnitFrom.Symbol;
	        else
		        inUnitBlock.Text = Conv.UnitFrom.Symbol;
	        _forEmpty = forEmpty;
        }
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // Handlers are moved from the previous host to the new one, so a control that changes
            // list items does not keep reacting to the old one.
            if (_parentItem != null)
            {
                _parentItem.MouseEnter -= onMouseEnter;
                _parentItem.MouseLeave -= onMouseLeave;
                _parentItem.MouseMove -= onMouseMove;
                _parentItem.PreviewMouseDown -= onMouseDown;
            }
	        _parentItem = this.findParent<ListViewItem>();
            if (_parentItem != null)
            {
                _parentItem.MouseEnter += onMouseEnter;
                _parentItem.MouseLeave += onMouseLeave;
                _parentItem.PreviewMouseDown += onMouseDown;
                _parentItem.MouseMove += onMouseMove;
            }
        }
        void onMouseMove(object sender, MouseEventArgs e)
        {
            if (Conv is ConversionGroup)
                return;
            MainPanel.onItemHighlight(this);
        }
        void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Conv is ConversionGroup)
                return;
            // A press that lands on the favorite or copy button is left to that button and does
            // not select the row.
            var test1 = VisualTreeHelper.HitTest(favBtn, e.GetPosition(favBtn));
            var test2 = VisualTreeHelper.HitTest(copyBtn, e.GetPosition(copyBtn));
            var isBtnHit = test1 != null || test2 != null;
            if (!isBtnHit)
		        MainPanel.selectSuggestionItem(this, suppressEvents: false);
        }
        void onMouseEnter(object sender, MouseEventArgs e)
        {
            if (Conv is ConversionGroup)
                return;
            copyBtn.Visibility = favBtn.Visibility = Visibility.Visible;
            MainPanel.onItemHighlight(this);
        }
        void onMouseLeave(object sender, MouseEventArgs e)
        {
            if (Conv is ConversionGroup)
                return;
            // After the mouse leaves, the favorite button stays visible only when it is checked.
            copyBtn.Visibility = Visibility.Hidden;
            if (favBtn.IsChecked != true)
                favBtn.Visibility = Visibility.Hidden;
        }
        internal void updateValue(bool force = false)
        {
            if (Conv is ConversionGroup)
                return;
	        var empty = MainPanel.InputBox.ValueBox.Text == "" && MainPanel.InputBox.UnitBox.Text == "";
	        // Rebuilds only when forced, when the conversion value has changed, or when the input
	        // flips between empty and non-empty; the source text is rebuilt only on that flip.
	        if (force || Conv.Value != _lastValue || empty != _forEmpty)
	        {
		        if (empty != _forEmpty)
			        makeInUnit(empty);
		        _lastValue = Conv.Value;
                outValueBlock.Text = string.Format("{0} {1}", Conv.ValueString, Conv.UnitTo.Symbol);
            }
        }
        void favBtnChecked(object sender, RoutedEventArgs e)
        {
            if (favBtn.IsChecked == true)
	            Favorites.add(Conv.UnitFrom, Conv.UnitTo);
	        else
		        Favorites.remove(Conv.UnitFrom, Conv.UnitTo);
        }
        void copyBtnClick(object sender, RoutedEventArgs e)
        {
            Helper.copyToClipboard(Conv.Value, Conv.UnitTo);
        }
    }
}
