using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;

namespace ToolboxCommon.LicenseViews
{
    /// <summary>
    /// Builds an HTML document from the bound values: a Grid gives one paragraph per TextBlock it
    /// holds, any other value its text.
    /// </summary>
    public class GridToHtmlDocumentMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var html = new StringBuilder("<html><body>");
            foreach (object value in values)
            {
                var grid = value as Grid;
                var texts = grid != null ? grid.Children.OfType<TextBlock>().Select(t => t.Text) : new[] { value?.ToString() };
                foreach (string text in texts)
                    html.AppendFormat("<p>{0}</p>", WebUtility.HtmlEncode(text));
            }
            return html.Append("</body></html>").ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
