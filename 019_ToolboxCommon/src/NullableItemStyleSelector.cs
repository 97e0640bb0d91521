using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ToolboxCommon
{
	/// <summary>
	/// Picks between two style sources by whether the item is null, so empty items can look
	/// different from filled ones.
	/// </summary>
	public class NullableItemStyleSelector : StyleSelector
	{
        #region Properties

        /// <summary>
        /// Gets or sets the style used to display an item.
        /// </summary>
        public Style ItemStyle { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="StyleSelector"/> used to
        /// determine which <see cref="Style"/> to use to
        /// display an item.
        /// </summary>
        public StyleSelector ItemStyleSelector { get; set; }

        /// <summary>
        /// Gets or sets the style used to display a null item.
        /// </summary>
        public Style NullItemStyle { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="StyleSelector"/> used to
        /// determine which <see cref="Style"/> to use to
        /// display a null item.
        /// </summary>
        public StyleSelector NullItemStyleSelector { get; set; }

        #endregion

        #region Methods

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // A set style always wins over its selector; the selector is asked only when the style
            // is null. If both are null the result is null, so no style from this selector
            // applies.
            return item != null
                ? ItemStyle ?? ItemStyleSelector?.SelectStyle(item, container)
                : NullItemStyle ?? NullItemStyleSelector?.SelectStyle(item, container);
        }

        #endregion
    }

	/// <summary>
	/// Lets markup build the style selector inline instead of declaring it as a resource.
	/// </summary>
	public class NullableItemStyleSelectorExtension : MarkupExtension
	{
        #region Properties

        /// <summary>
        /// Gets or sets the style used to display an item.
        /// </summary>
        public Style ItemStyle { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="StyleSelector"/> used to
        /// determine which <see cref="Style"/> to use to
        /// display an item.
        /// </summary>
        public StyleSelector ItemStyleSelector { get; set; }

        /// <summary>
        /// Gets or sets the style used to display a null item.
        /// </summary>
        public Style NullItemStyle { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="StyleSelector"/> used to
        /// determine which <see cref="Style"/> to use to
        /// display a null item.
        /// </summary>
        public StyleSelector NullItemStyleSelector { get; set; }

        #endregion

        #region MarkupExtension Overrides

        /// <summary>
        /// Creates a separate selector each time, copying the current property values into it.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NullableItemStyleSelector
            {
                ItemStyle = ItemStyle,
                ItemStyleSelector = ItemStyleSelector,
                NullItemStyle = NullItemStyle,
                NullItemStyleSelector = NullItemStyleSelector
            };
        }

        #endregion
    }
}
