namespace UnitConverter.Controls
{
    /// <summary>
    /// Defines the types of resources to be used with the unit converter
    /// </summary>
    internal enum ControlUsages
    {
        /// <summary>
        /// Resources are used for the value to convert.
        /// </summary>
        ForInputValue,

        /// <summary>
        /// Resources are used for the result of the conversion.
        /// </summary>
        ForResult,
    }
}

namespace UnitConverter.Controls
{
    /// <summary>
    ///  Values that represent how a list of units can be sorted.
    /// </summary>
    public enum UnitsSortType
    {
        /// <summary>
        ///  Sort the units by the popular ones first followed by the regular ones alphabetically. This is the default.
        /// </summary>
        Popular,

        /// <summary>
        ///  Sort the units alphabetically.
        /// </summary>
        Alphabetically,

        /// <summary>
        ///  Sort the units by category and then alphabetically within the category.
        /// </summary>
        Categories,
    }
}
