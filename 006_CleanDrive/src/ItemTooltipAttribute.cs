using System;

namespace CleanDrive
{
    /// <summary>
    /// Holds either a resource property name or literal tooltip text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ItemTooltipAttribute : Attribute
    {
        public ItemTooltipAttribute(string tip)
        {
            Tooltip = tip;
        }

        public string Tooltip
        {
            get;
            private set;
        }
    }
}
