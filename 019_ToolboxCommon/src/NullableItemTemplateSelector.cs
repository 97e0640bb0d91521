using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ToolboxCommon
{
	/// <summary>
	/// Picks between two template sources by whether the item is null, so one control can show a
	/// placeholder for an empty item and a normal template otherwise.
	/// </summary>
	public class NullableItemTemplateSelector : DataTemplateSelector
	{
        #region Properties

        /// <summary>
        /// Gets or sets the template used to display an item.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplateSelector"/> used to
        /// determine which <see cref="DataTemplate"/> to use to
        /// display an item.
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector { get; set; }

        /// <summary>
        /// Gets or sets the template used to display a null item.
        /// </summary>
        public DataTemplate NullItemTemplate { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplateSelector"/> used to
        /// determine which <see cref="DataTemplate"/> to use to
        /// display a null item.
        /// </summary>
        public DataTemplateSelector NullItemTemplateSelector { get; set; }

        #endregion

        #region Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A set template always wins over its selector; the selector runs only when the
            // template is null. If both are null the result is null, which leaves the choice to
            // WPF's default template lookup.
            return item != null
                ? ItemTemplate ?? ItemTemplateSelector?.SelectTemplate(item, container)
                : NullItemTemplate ?? NullItemTemplateSelector?.SelectTemplate(item, container);
        }

        #endregion
    }

	/// <summary>
	/// Lets markup build the selector inline instead of declaring it as a resource first.
	/// </summary>
	public class NullableItemTemplateSelectorExtension : MarkupExtension
	{
        #region Properties

        /// <summary>
        /// Gets or sets the template used to display an item.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplateSelector"/> used to
        /// determine which <see cref="DataTemplate"/> to use to
        /// display an item.
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector { get; set; }

        /// <summary>
        /// Gets or sets the template used to display a null item.
        /// </summary>
        public DataTemplate NullItemTemplate { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplateSelector"/> used to
        /// determine which <see cref="DataTemplate"/> to use to
        /// display a null item.
        /// </summary>
        public DataTemplateSelector NullItemTemplateSelector { get; set; }

        #endregion

        #region MarkupExtension Overrides

        /// <summary>
        /// Returns a new selector on every use, copying the four values as they stand now, so later
        /// changes to this extension do not reach selectors already handed out.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NullableItemTemplateSelector
            {
                ItemTemplate = ItemTemplate,
                ItemTemplateSelector = ItemTemplateSelector,
                NullItemTemplate = NullItemTemplate,
                NullItemTemplateSelector = NullItemTemplateSelector
            };
        }

        #endregion
    }
}
