using System;
using System.Windows.Media;

namespace CleanDrive
{
    /// <summary>
    /// Gives a category's color as a string that ColorConverter parses; a string it cannot parse
    /// throws when the attribute is read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ItemColorAttribute : Attribute
    {
        public ItemColorAttribute(string color)
        {
            Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
        }

        public ItemColorAttribute(Color color)
        {
            Color = color;
        }

        public Color Color
        {
            get;
            private set;
        }
    }
}
