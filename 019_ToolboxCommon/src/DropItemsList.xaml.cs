/*
 * A reusable list panel that exposes ItemsControl-style properties plus titles and a list height,
 * and turns clicks on its action, clear-all and new-item controls into plain Action events. The
 * XAML binds to these properties through the DataContext set to the control itself. Callers reach
 * the inner ListBox and Grid directly through ItemsList and MainGrid.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>
    /// Interaction logic for DropItemsList.xaml
    /// </summary>
    public partial class DropItemsList : UserControl
    {
        public DropItemsList()
        {
            InitializeComponent();
            // Binding the control to itself lets the XAML refer to ActionButtonTitle, ItemsSource
            // and the rest by path; a DataContext inherited from a parent no longer reaches these
            // bindings.
            DataContext = this;
        }

        /// <summary>
        /// Registered without metadata, so the three titles read as null until set.
        /// </summary>
        public static readonly DependencyProperty ActionButtonTitleProp = DependencyProperty.Register("ActionButtonTitle", typeof(string), typeof(DropItemsList));
        public static readonly DependencyProperty NewItemTitleProp = DependencyProperty.Register("NewItemTitle", typeof(string), typeof(DropItemsList));
        public static readonly DependencyProperty HeaderTitleProp = DependencyProperty.Register("HeaderTitle", typeof(string), typeof(DropItemsList));
        public static readonly DependencyProperty ItemsListHeightProp = DependencyProperty.Register("ItemsListHeight", typeof(int), typeof(DropItemsList), new UIPropertyMetadata(196));

        /// <summary>
        /// AddOwner shares the ItemsControl property identities rather than registering new ones,
        /// keeping their names and value types.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProp = ItemsControl.ItemsSourceProperty.AddOwner(typeof(DropItemsList));
        /// <summary>
        /// The default container style is looked up once, when the static field is initialized,
        /// from application resources; Application.Current must exist and hold UIKit.ListBoxItem by
        /// then, otherwise type initialization fails.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleProp = ItemsControl.ItemContainerStyleProperty.AddOwner(typeof(DropItemsList), new PropertyMetadata(Application.Current.FindResource("UIKit.ListBoxItem")));
        public static readonly DependencyProperty ItemContainerStyleSelectorProp = ItemsControl.ItemContainerStyleSelectorProperty.AddOwner(typeof(DropItemsList));
        public static readonly DependencyProperty ItemTemplateProp = ItemsControl.ItemTemplateProperty.AddOwner(typeof(DropItemsList));
        public static readonly DependencyProperty ItemTemplateSelectorProp = ItemsControl.ItemTemplateSelectorProperty.AddOwner(typeof(DropItemsList));


        /// <summary>
        /// Wrappers only call GetValue and SetValue because WPF bindings and styles set the
        /// property directly, bypassing these setters.
        /// </summary>
        public string ActionButtonTitle
        {
            get { return GetValue(ActionButtonTitleProp) as string; }
            set { SetValue(ActionButtonTitleProp, value); }
        }

        public string NewItemTitle
        {
            get { return GetValue(NewItemTitleProp) as string; }
            set { SetValue(NewItemTitleProp, value); }
        }

        public string HeaderTitle
        {
            get { return GetValue(HeaderTitleProp) as string; }
            set { SetValue(HeaderTitleProp, value); }
        }

        public int ItemsListHeight
        {
            get { return (int)GetValue(ItemsListHeightProp); }
            set { SetValue(ItemsListHeightProp, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return GetValue(ItemsSourceProp) as IEnumerable; }
            set { SetValue(ItemsSourceProp, value); }
        }

        public Style ItemContainerStyle
        {
            get { return GetValue(ItemContainerStyleProp) as Style; }
            set { SetValue(ItemContainerStyleProp, value); }
        }

        public StyleSelector ItemContainerStyleSelector
        {
            get { return GetValue(ItemContainerStyleSelectorProp) as StyleSelector; }
            set { SetValue(ItemContainerStyleSelectorProp, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return GetValue(ItemTemplateProp) as DataTemplate; }
            set { SetValue(ItemTemplateProp, value); }
        }

        public DataTemplateSelector ItemTemplateSelector
        {
            get { return GetValue(ItemTemplateSelectorProp) as DataTemplateSelector; }
            set { SetValue(ItemTemplateSelectorProp, value); }
        }

        public event Action ActionButtonClick;
        public event Action NewItemClick;
        public event Action ClearAllClick;

        /// <summary>
        /// Expose the named XAML elements so callers can manipulate the list and layout directly.
        /// </summary>
        public ListBox ItemsList { get { return _itemsList; } }
        public Grid MainGrid { get { return _mainGrid; } }

        /// <summary>
        /// Click handlers wired in XAML; each raises its event only if there is a subscriber,
        /// otherwise the click does nothing.
        /// </summary>
        private void btnActionClick(object sender, RoutedEventArgs e)
        {
            if (ActionButtonClick != null)
                ActionButtonClick();
        }

        private void clearAllClick(object sender, RoutedEventArgs e)
        {
            if (ClearAllClick != null)
                ClearAllClick();
        }

        private void addItemClick(object sender, RoutedEventArgs e)
        {
            if (NewItemClick != null)
                NewItemClick();
        }
    }
}
