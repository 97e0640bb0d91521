/*
 * Turns a brush string such as "#FF0000" into a Brush, using one shared BrushConverter.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ToolboxCommon
{
    public class ThemeParser
    {
        public Brush brush(String brStr)
        {
            return _brConv.ConvertFromString(brStr) as Brush;
        }

        static readonly BrushConverter _brConv = new BrushConverter();
    }
}
