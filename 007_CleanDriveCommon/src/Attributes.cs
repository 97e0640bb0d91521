/*
 * Attributes that can only be placed on fields and attach display and behaviour metadata: a
 * cleaner type, a tooltip, normal and hover colours, a visibility flag and an elevation flag. Each
 * one keeps the value it was built with in a property that nothing outside can set.
 */
using System;
using System.Windows.Media;

namespace CleanDriveCommon
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CleanerTypeAttribute : Attribute
    {
        public CleanerTypeAttribute(Type value)
        {
            Value = value;
        }
        public Type Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ItemTooltipAttribute : Attribute
    {
        public ItemTooltipAttribute(string tip)
        {
            Tooltip = tip;
        }
        public string Tooltip { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ItemColorAttribute : Attribute
    {
        public Color Color { get; private set; }
        public ItemColorAttribute(string color)
        {
            // The string goes through the WPF ColorConverter, so it accepts a colour name or a hex
            // form. An invalid string throws when the attribute is built, which happens when
            // reflection reads it.
            Color =(Color)ColorConverter.ConvertFromString(color);
        }
        public ItemColorAttribute(Color color)
        {
            Color = color;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ItemHoverColorAttribute : Attribute
    {
        public Color Color { get; private set; }
        public ItemHoverColorAttribute(string color)
        {
            // The string is converted the same way as in ItemColorAttribute, with the same throw
            // on a bad value.
            Color = (Color)ColorConverter.ConvertFromString(color);
        }
        public ItemHoverColorAttribute(Color color)
        {
            Color = color;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckVisibilityAttribute : Attribute
    {
        /// <summary>
        /// With no argument the flag is false.
        /// </summary>
        public CheckVisibilityAttribute(bool value = false)
        {
            Value = value;
        }
        public bool Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NeedElevationAttribute : Attribute
    {
        /// <summary>
        /// Elevation is needed by default; pass false to mark an item that runs without it.
        /// </summary>
        public NeedElevationAttribute(bool value = true)
        {
            IsElevationNeeded = value;
        }
        public bool IsElevationNeeded { get; private set; }
    }
}
