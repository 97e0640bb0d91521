/*
 * Declares WPF attached properties that styles and templates can set on any element: a day index,
 * a text-error flag, dropdown menu width, margin, image and selected flag, watermark text,
 * password length and a password-hidden flag. Each is a static DependencyProperty registered with
 * CustomProperties as owner, paired with a static Get/Set that reads or writes the value on the
 * element passed in. XAML resolves the attached syntax through that pair, so the accessor names
 * must match the registered name. Values live in each element's own property store, so elements do
 * not share them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon
{
	/// <summary>
	/// Derives from DependencyObject but holds no instance state; every member is static and the
	/// class only serves as the owner type of the registrations.
	/// </summary>
	public class CustomProperties : DependencyObject
	{
		public static void SetDayIndex(DependencyObject element, int value)
		{
			element.SetValue(DayIndexProperty, value);
		}
		public static int GetDayIndex(DependencyObject element)
		{
			// An element that never set this reads the metadata default of -1, so the cast always
			// has an int to unbox.
			return (int)element.GetValue(DayIndexProperty);
		}
		/// <summary>
		/// Defaults to -1 so an element that was never given a day can be told apart from day 0.
		/// </summary>
		public static readonly DependencyProperty DayIndexProperty = DependencyProperty.RegisterAttached("DayIndex", typeof(int), typeof(CustomProperties), new PropertyMetadata(-1));

		public static void SetContainsUserTextError(DependencyObject element, bool value)
		{
			element.SetValue(ContainsUserTextErrorProperty, value);
		}
		public static bool GetContainsUserTextError(DependencyObject element)
		{ 
			return (bool)element.GetValue(ContainsUserTextErrorProperty);
		}
		/// <summary>
		/// Registered without metadata, so an element that never set it reads false.
		/// </summary>
		public static readonly DependencyProperty ContainsUserTextErrorProperty = DependencyProperty.RegisterAttached("ContainsUserTextError", typeof(bool), typeof(CustomProperties));

//************** dropdown menu

		public static void SetDropdownMenuWidth(DependencyObject element, int value)
		{
			element.SetValue(DropdownMenuWidthProperty, value);
		}
		public static int GetDropdownMenuWidth(DependencyObject element)
		{
			return (int)element.GetValue(DropdownMenuWidthProperty);
		}
		/// <summary>
		/// No metadata is given, so an unset width reads 0.
		/// </summary>
		public static readonly DependencyProperty DropdownMenuWidthProperty = DependencyProperty.RegisterAttached("DropdownMenuWidth", typeof(int), typeof(CustomProperties));

		public static void SetDropdownMenuMargin(DependencyObject element, Thickness value)
		{
			element.SetValue(DropdownMenuMarginProperty, value);
		}
		public static Thickness GetDropdownMenuMargin(DependencyObject element)
		{
			return (Thickness)element.GetValue(DropdownMenuMarginProperty);
		}
		/// <summary>
		/// Unset margins read as the default Thickness, zero on every side.
		/// </summary>
		public static readonly DependencyProperty DropdownMenuMarginProperty = DependencyProperty.RegisterAttached("DropdownMenuMargin", typeof(Thickness), typeof(CustomProperties));

		public static void SetDropDownmenuImage(DependencyObject element, ImageSource value)
		{
			element.SetValue(DropDownmenuImageProperty, value);
		}
		public static ImageSource GetDropDownmenuImage(DependencyObject element)
		{
			// Uses as rather than a cast, so an unset image comes back as null.
			return element.GetValue(DropDownmenuImageProperty) as ImageSource;
		}
		public static readonly DependencyProperty DropDownmenuImageProperty = DependencyProperty.RegisterAttached("DropDownmenuImage", typeof(ImageSource), typeof(CustomProperties));

		public static void SetComboboxSelected(DependencyObject element, bool value)
		{
			element.SetValue(ComboboxSelectedProperty, value);
		}
		public static bool GetComboboxSelected(DependencyObject element)
		{
			return (bool)element.GetValue(ComboboxSelectedProperty);
		}
		public static readonly DependencyProperty ComboboxSelectedProperty = DependencyProperty.RegisterAttached("ComboboxSelected", typeof(bool), typeof(CustomProperties));

		#region Watermark
		public static string GetWatermarkText(DependencyObject obj)
		{
			return obj.GetValue(WatermarkTextProperty) as string;
		}

		public static void SetWatermarkText(DependencyObject obj, string value)
		{
			obj.SetValue(WatermarkTextProperty, value);
		}
		/// <summary>
		/// Reads null until a watermark is set.
		/// </summary>
		public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.RegisterAttached("WatermarkText", typeof(string), typeof(CustomProperties));
		#endregion

		#region Password length
		public static int GetPasswordLength(DependencyObject obj)
		{
			return (int)obj.GetValue(PasswordLengthProperty);
		}

		public static void SetPasswordLength(DependencyObject obj, int value)
		{
			obj.SetValue(PasswordLengthProperty, value);
		}

		/// <summary>
		/// UIPropertyMetadata sets the default to 0, so the length reads 0 before anything sets it.
		/// </summary>
		public static readonly DependencyProperty PasswordLengthProperty = DependencyProperty.RegisterAttached("PasswordLength", typeof(int), typeof(CustomProperties), new UIPropertyMetadata(0));
		#endregion

		#region Password content hidden
		public static bool GetPasswordContentHidden(DependencyObject obj)
		{
			return (bool)obj.GetValue(PasswordContentHiddenProperty);
		}

		public static void SetPasswordContentHidden(DependencyObject obj, bool value)
		{
			obj.SetValue(PasswordContentHiddenProperty, value);
		}

		/// <summary>
		/// Registered without metadata, so an unset element reads false.
		/// </summary>
		public static readonly DependencyProperty PasswordContentHiddenProperty = DependencyProperty.RegisterAttached("PasswordContentHidden", typeof(bool), typeof(CustomProperties));
		#endregion
	}
}
