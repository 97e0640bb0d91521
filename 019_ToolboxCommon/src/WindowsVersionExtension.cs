/*
 * XAML markup extension that yields one of two font families, depending on the Windows build
 * number.
 */
using System;
using System.Windows.Media;
using System.Windows.Markup;

namespace ToolboxCommon
{
	public class WindowsVersionExtension : MarkupExtension
	{
		public FontFamily Windows10FontFamily { get; set; }
		public FontFamily Windows11FontFamily { get; set; }
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Build 22000 or later (for example 22631) returns Windows11FontFamily; a lower build
			// such as 19045 returns Windows10FontFamily, and an unset property yields null.
			if (Utils.OSVersion.Build >= 22000)
				return Windows11FontFamily;

			return Windows10FontFamily;
		}
	}
}
