/*
 * Declares a set of WPF attached dependency properties that store appearance settings on any
 * UIElement. Most are brushes for the normal, hover, pressed, disabled and checked states, and the
 * rest are a size, flags, a margin, a corner value and a visibility. Each setting follows one
 * pattern: a static readonly field registers the property with UIKit as owner, and a Set/Get pair
 * forwards to SetValue and GetValue on the element. No change callbacks or coercion are
 * registered, so storing a value does nothing by itself and only matters where something reads it
 * back. Values are kept per element and per property, and each field holds only the registration
 * and its default.
 */
using System.Windows;
using System.Windows.Media;
namespace ToolboxCommon
{
    /// <summary>
    /// Static because it only owns property identifiers and their accessors. Registration runs
    /// once, when the type's static fields initialize. Registering the same name twice for this
    /// owner throws, so every name string here must stay unique.
    /// </summary>
    public static class UIKit
    {
        /// <summary>
        /// The registered name "NormalBorder" matches the suffix of SetNormalBorder and
        /// GetNormalBorder, and XAML attribute syntax for attached properties goes through those
        /// static accessors, so the string and the method names are kept identical. The default
        /// Brushes.Transparent is a shared frozen brush, returned to every element that has no
        /// value of its own, so an unset border reads back as a brush that draws nothing rather
        /// than as null.
        /// </summary>
        public static readonly DependencyProperty NormalBorderProp = DependencyProperty.RegisterAttached("NormalBorder", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetNormalBorder(UIElement element, Brush value)
        {
            // SetValue stores a local value, which outranks style setters. Calling ClearValue with
            // NormalBorderProp later brings back the Transparent default.
            element.SetValue(NormalBorderProp, value);
        }
        public static Brush GetNormalBorder(UIElement element)
        {
            // The direct cast cannot fail on a stored value, because the property system rejects
            // anything that is not a Brush or null when the value is set.
            return (Brush)element.GetValue(NormalBorderProp);
        }

        /// <summary>
        /// Background brush for the resting state. Like every Normal, Hover, Disabled and Pressed
        /// brush in this class, it defaults to Transparent, so reading it from an element that
        /// never set it returns a brush, not null.
        /// </summary>
        public static readonly DependencyProperty NormalBackgroundProp = DependencyProperty.RegisterAttached("NormalBackground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetNormalBackground(UIElement element, Brush value)
        {
            element.SetValue(NormalBackgroundProp, value);
        }
        public static Brush GetNormalBackground(UIElement element)
        {
            return (Brush)element.GetValue(NormalBackgroundProp);
        }

        /// <summary>
        /// Stroke is a separate slot from the border brush and the two are stored independently, so
        /// setting one never changes the other.
        /// </summary>
        public static readonly DependencyProperty NormalStrokeProp = DependencyProperty.RegisterAttached("NormalStroke", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetNormalStroke(UIElement element, Brush value)
        {
            element.SetValue(NormalStrokeProp, value);
        }
        public static Brush GetNormalStroke(UIElement element)
        {
            return (Brush)element.GetValue(NormalStrokeProp);
        }

        /// <summary>
        /// Passing null to the setter is accepted and stored as a local null, which is not the same
        /// as clearing it: GetNormalForeground then returns null instead of Transparent.
        /// </summary>
        public static readonly DependencyProperty NormalForegroundProp = DependencyProperty.RegisterAttached("NormalForeground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetNormalForeground(UIElement element, Brush value)
        {
            element.SetValue(NormalForegroundProp, value);
        }
        public static Brush GetNormalForeground(UIElement element)
        {
            return (Brush)element.GetValue(NormalForegroundProp);
        }

        /// <summary>
        /// Brushes for the pointer-over state. Nothing here tracks the mouse; the value is only
        /// stored until a reader picks it for that state.
        /// </summary>
        public static readonly DependencyProperty HoverBorderProp = DependencyProperty.RegisterAttached("HoverBorder", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetHoverBorder(UIElement element, Brush value)
        {
            element.SetValue(HoverBorderProp, value);
        }
        public static Brush GetHoverBorder(UIElement element)
        {
            return (Brush)element.GetValue(HoverBorderProp);
        }

        /// <summary>
        /// Independent of NormalBackground, so an element that sets only one of the two leaves the
        /// other at Transparent.
        /// </summary>
        public static readonly DependencyProperty HoverBackgroundProp = DependencyProperty.RegisterAttached("HoverBackground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetHoverBackground(UIElement element, Brush value)
        {
            element.SetValue(HoverBackgroundProp, value);
        }
        public static Brush GetHoverBackground(UIElement element)
        {
            return (Brush)element.GetValue(HoverBackgroundProp);
        }

        /// <summary>
        /// Disabled-state brushes are stored whatever the element's IsEnabled is. This class does
        /// not watch IsEnabled, so these values stay readable while the element is enabled.
        /// </summary>
        public static readonly DependencyProperty DisabledBorderProp = DependencyProperty.RegisterAttached("DisabledBorder", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetDisabledBorder(UIElement element, Brush value)
        {
            element.SetValue(DisabledBorderProp, value);
        }
        public static Brush GetDisabledBorder(UIElement element)
        {
            return (Brush)element.GetValue(DisabledBorderProp);
        }

        public static readonly DependencyProperty DisabledBackgroundProp = DependencyProperty.RegisterAttached("DisabledBackground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetDisabledBackground(UIElement element, Brush value)
        {
            element.SetValue(DisabledBackgroundProp, value);
        }
        public static Brush GetDisabledBackground(UIElement element)
        {
            return (Brush)element.GetValue(DisabledBackgroundProp);
        }

        public static readonly DependencyProperty DisabledForegroundProp = DependencyProperty.RegisterAttached("DisabledForeground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetDisabledForeground(UIElement element, Brush value)
        {
            element.SetValue(DisabledForegroundProp, value);
        }
        public static Brush GetDisabledForeground(UIElement element)
        {
            return (Brush)element.GetValue(DisabledForegroundProp);
        }

        /// <summary>
        /// The order in which the fields are declared does not matter, because each static
        /// initializer registers its own property without depending on the others.
        /// </summary>
        public static readonly DependencyProperty PressedForegroundProp = DependencyProperty.RegisterAttached("PressedForeground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetPressedForeground(UIElement element, Brush value)
        {
            element.SetValue(PressedForegroundProp, value);
        }
        public static Brush GetPressedForeground(UIElement element)
        {
            return (Brush)element.GetValue(PressedForegroundProp);
        }


        public static readonly DependencyProperty PressedBorderProp = DependencyProperty.RegisterAttached("PressedBorder", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetPressedBorder(UIElement element, Brush value)
        {
            element.SetValue(PressedBorderProp, value);
        }
        public static Brush GetPressedBorder(UIElement element)
        {
            return (Brush)element.GetValue(PressedBorderProp);
        }

        public static readonly DependencyProperty PressedBackgroundProp = DependencyProperty.RegisterAttached("PressedBackground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetPressedBackground(UIElement element, Brush value)
        {
            element.SetValue(PressedBackgroundProp, value);
        }
        public static Brush GetPressedBackground(UIElement element)
        {
            return (Brush)element.GetValue(PressedBackgroundProp);
        }


        /// <summary>
        /// Border brush for the checked state, Transparent by default like the rest of this group.
        /// </summary>
        public static readonly DependencyProperty CheckedBorderProp = DependencyProperty.RegisterAttached("CheckedBorder", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedBorder(UIElement element, Brush value)
        {
            element.SetValue(CheckedBorderProp, value);
        }
        public static Brush GetCheckedBorder(UIElement element)
        {
            return (Brush)element.GetValue(CheckedBorderProp);
        }

        public static readonly DependencyProperty CheckedBackgroundProp = DependencyProperty.RegisterAttached("CheckedBackground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedBackground(UIElement element, Brush value)
        {
            element.SetValue(CheckedBackgroundProp, value);
        }
        public static Brush GetCheckedBackground(UIElement element)
        {
            return (Brush)element.GetValue(CheckedBackgroundProp);
        }

        /// <summary>
        /// These are separate properties from HoverBorder and HoverBackground, so an element can
        /// hold different hover brushes for its checked and unchecked looks.
        /// </summary>
        public static readonly DependencyProperty CheckedHoverBorderProp = DependencyProperty.RegisterAttached("CheckedHoverBorder", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedHoverBorder(UIElement element, Brush value)
        {
            element.SetValue(CheckedHoverBorderProp, value);
        }
        public static Brush GetCheckedHoverBorder(UIElement element)
        {
            return (Brush)element.GetValue(CheckedHoverBorderProp);
        }

        public static readonly DependencyProperty CheckedHoverBackgroundProp = DependencyProperty.RegisterAttached("CheckedHoverBackground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedHoverBackground(UIElement element, Brush value)
        {
            element.SetValue(CheckedHoverBackgroundProp, value);
        }
        public static Brush GetCheckedHoverBackground(UIElement element)
        {
            return (Brush)element.GetValue(CheckedHoverBackgroundProp);
        }

        /// <summary>
        /// Registered without PropertyMetadata, so unlike the properties around it the default is
        /// null, not Transparent. An element that never sets it reads back null.
        /// </summary>
        public static readonly DependencyProperty CheckedPressedBackgroundProp = DependencyProperty.RegisterAttached("CheckedPressedBackground", typeof(Brush), typeof(UIKit));
        public static void SetCheckedPressedBackground(UIElement element, Brush value)
        {
            element.SetValue(CheckedPressedBackgroundProp, value);
        }
        public static Brush GetCheckedPressedBackground(UIElement element)
        {
            // Uses "as" rather than a cast. Because the default is null, this returns null for
            // unset elements, and callers must handle a null brush here.
            return element.GetValue(CheckedPressedBackgroundProp) as Brush;
        }

        /// <summary>
        /// The name is spelled CheckedDisbled in the registration string, the field and both
        /// accessors alike, so XAML has to use that exact spelling to reach it.
        /// </summary>
        public static readonly DependencyProperty CheckedDisbledBackgroundProp = DependencyProperty.RegisterAttached("CheckedDisbledBackground", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedDisbledBackground(UIElement element, Brush value)
        {
            element.SetValue(CheckedDisbledBackgroundProp, value);
        }
        public static Brush GetCheckedDisbledBackground(UIElement element)
        {
            return (Brush)element.GetValue(CheckedDisbledBackgroundProp);
        }

        /// <summary>
        /// The default is written as 20d because PropertyMetadata needs the default's runtime type
        /// to match the property type. An int literal 20 would box as Int32, and registering it for
        /// a double property would throw.
        /// </summary>
        public static readonly DependencyProperty CheckSizeProp = DependencyProperty.RegisterAttached("CheckSize", typeof(double), typeof(UIKit), new PropertyMetadata(20d));
        public static void SetCheckSize(UIElement element, double value)
        {
            element.SetValue(CheckSizeProp, value);
        }
        public static double GetCheckSize(UIElement element)
        {
            // Unboxing to double is exact here, since only doubles can be stored under this
            // property.
            return (double)element.GetValue(CheckSizeProp);
        }

        /// <summary>
        /// Defaults to true, so the underline flag reads as on for every element unless it
        /// explicitly sets false.
        /// </summary>
        public static readonly DependencyProperty LinkUnderlineProp = DependencyProperty.RegisterAttached("LinkUnderline", typeof(bool), typeof(UIKit), new PropertyMetadata(true));
        public static void SetLinkUnderline(UIElement element, bool value)
        {
            element.SetValue(LinkUnderlineProp, value);
        }
        public static bool GetLinkUnderline(UIElement element)
        {
            return (bool)element.GetValue(LinkUnderlineProp);
        }

        /// <summary>
        /// Third property under the CheckedDisbled name, also defaulting to Transparent.
        /// </summary>
        public static readonly DependencyProperty CheckedDisbledMarkProp = DependencyProperty.RegisterAttached("CheckedDisbledMark", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.Transparent));
        public static void SetCheckedDisbledMark(UIElement element, Brush value)
        {
            element.SetValue(CheckedDisbledMarkProp, value);
        }
        public static Brush GetCheckedDisbledMark(UIElement element)
        {
            return (Brush)element.GetValue(CheckedDisbledMarkProp);
        }

        /// <summary>
        /// The four RadioButton brushes default to Brushes.White rather than Transparent, so an
        /// unset element reads back an opaque white brush.
        /// </summary>
        public static readonly DependencyProperty RadioButtonBackgroundColorProp = DependencyProperty.RegisterAttached("RadioButtonBackgroundColor", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.White));
        public static void SetRadioButtonBackgroundColor(UIElement element, Brush value)
        {
            element.SetValue(RadioButtonBackgroundColorProp, value);
        }
        public static Brush GetRadioButtonBackgroundColor(UIElement element)
        {
            return (Brush)element.GetValue(RadioButtonBackgroundColorProp);
        }

        public static readonly DependencyProperty RadioButtonBorderColorProp = DependencyProperty.RegisterAttached("RadioButtonBorderColor", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.White));
        public static void SetRadioButtonBorderColor(UIElement element, Brush value)
        {
            element.SetValue(RadioButtonBorderColorProp, value);
        }
        public static Brush GetRadioButtonBorderColor(UIElement element)
        {
            return (Brush)element.GetValue(RadioButtonBorderColorProp);
        }

        /// <summary>
        /// A single hover brush for this group, not split into border and background the way
        /// HoverBorder and HoverBackground are.
        /// </summary>
        public static readonly DependencyProperty RadioButtonHoverColorProp = DependencyProperty.RegisterAttached("RadioButtonHoverColor", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.White));
        public static void SetRadioButtonHoverColor(UIElement element, Brush value)
        {
            element.SetValue(RadioButtonHoverColorProp, value);
        }
        public static Brush GetRadioButtonHoverColor(UIElement element)
        {
            return (Brush)element.GetValue(RadioButtonHoverColorProp);
        }

        public static readonly DependencyProperty RadioButtonForegroundColorProp = DependencyProperty.RegisterAttached("RadioButtonForegroundColor", typeof(Brush), typeof(UIKit), new PropertyMetadata(Brushes.White));
        public static void SetRadioButtonForegroundColor(UIElement element, Brush value)
        {
            element.SetValue(RadioButtonForegroundColorProp, value);
        }
        public static Brush GetRadioButtonForegroundColor(UIElement element)
        {
            return (Brush)element.GetValue(RadioButtonForegroundColorProp);
        }

        /// <summary>
        /// Defaults to true. The metadata is plain PropertyMetadata without inheritance, so setting
        /// it on a container does not change what its child elements read.
        /// </summary>
        public static readonly DependencyProperty IsDarkThemeProp = DependencyProperty.RegisterAttached("IsDarkTheme", typeof(bool), typeof(UIKit), new PropertyMetadata(true));
        public static void SetIsDarkTheme(UIElement element, bool value)
        {
            element.SetValue(IsDarkThemeProp, value);
        }
        public static bool GetIsDarkTheme(UIElement element)
        {
            return (bool)element.GetValue(IsDarkThemeProp);
        }

        /// <summary>
        /// This is UIKit's own attached property, separate from Selector.IsSelected, so setting one
        /// leaves the other unchanged.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProp = DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(UIKit), new PropertyMetadata(false));
        public static void SetIsSelected(UIElement element, bool value)
        {
            element.SetValue(IsSelectedProp, value);
        }
        public static bool GetIsSelected(UIElement element)
        {
            return (bool)element.GetValue(IsSelectedProp);
        }

        /// <summary>
        /// Registered with no metadata, so the default is the value type's default: a Thickness of
        /// 0 on all four sides.
        /// </summary>
        public static readonly DependencyProperty ContentMarginProp = DependencyProperty.RegisterAttached("ContentMargin", typeof(Thickness), typeof(UIKit));
        public static void SetContentMargin(UIElement element, Thickness value)
        {
            element.SetValue(ContentMarginProp, value);
        }
        public static Thickness GetContentMargin(UIElement element)
        {
            // The unboxing cast is fine even when the property is unset, because the default is a
            // boxed Thickness and never null.
            return (Thickness)element.GetValue(ContentMarginProp);
        }

        /// <summary>
        /// A plain int with default 5, not the CornerRadius structure, so it holds a single number
        /// for all corners. The literal 5 is an int, matching the property type, so registration
        /// succeeds.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProp = DependencyProperty.RegisterAttached("CornerRadius", typeof(int), typeof(UIKit), new PropertyMetadata(5));
        public static void SetCornerRadius(UIElement element, int value)
        {
            element.SetValue(CornerRadiusProp, value);
        }
        public static int GetCornerRadius(UIElement element)
        {
            return (int)element.GetValue(CornerRadiusProp);
        }

        /// <summary>
        /// Defaults to false, so selection is not hidden unless an element opts in by setting true.
        /// </summary>
        public static readonly DependencyProperty ListItemHideSelectionProp = DependencyProperty.RegisterAttached("ListItemHideSelection", typeof(bool), typeof(UIKit), new PropertyMetadata(false));
        public static void SetListItemHideSelection(UIElement element, bool value)
        {
            element.SetValue(ListItemHideSelectionProp, value);
        }
        public static bool GetListItemHideSelection(UIElement element)
        {
            return (bool)element.GetValue(ListItemHideSelectionProp);
        }

        /// <summary>
        /// Typed as Visibility with default Visible. The value is always one of Visible, Hidden or
        /// Collapsed and can be assigned to a Visibility property without conversion.
        /// </summary>
        public static readonly DependencyProperty ClearButtonVisibilityProp = DependencyProperty.RegisterAttached("ClearButtonVisibility", typeof(Visibility), typeof(UIKit), new PropertyMetadata(Visibility.Visible));
        public static void SetClearButtonVisibility(UIElement element, Visibility value)
        {
            element.SetValue(ClearButtonVisibilityProp, value);
        }
        public static Visibility GetClearButtonVisibility(UIElement element)
        {
            // Unboxes the enum value, and unset elements return Visible.
            return (Visibility)element.GetValue(ClearButtonVisibilityProp);
        }
    }
}
