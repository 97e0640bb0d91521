/*
 * Applies theme-dependent brushes to WPF controls through UIKit's setters. Each brush comes from a
 * fixed static palette, chosen by the light or dark shade given at construction and, for buttons,
 * by the Colour choice. SetButtonProperties is the entry point for buttons: it runs the per-state
 * setters and then sets the dark-theme flag. Checkboxes, radio buttons and text boxes each get one
 * method that sets all their brushes at once.
 */
using System.Windows;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>
    /// Holds no per-element state, so one instance can style any number of elements, all in the
    /// same shade.
    /// </summary>
    public class ThemeUIKitHelper
    {
        /// <summary>
        /// Set only in the constructor, so switching between light and dark needs a new helper and
        /// a fresh call on each element.
        /// </summary>
        private Theme.Kinds Shade;
        /// <summary>
        /// With no argument, the helper uses the light shade.
        /// </summary>
        public ThemeUIKitHelper(Theme.Kinds shade = Theme.Kinds.Light)
        {
            Shade = shade;
        }

        /// <summary>
        /// Colour defaults to Blue. Each call below writes a different state (normal, foreground,
        /// disabled, pressed, hover), so this is the one call that covers every button state.
        /// Calling the public setters one by one leaves the other states as they were.
        /// </summary>
        public void SetButtonProperties(UIElement element, Colour colour = Colour.Blue)
        {
            SetDefault(element, colour);
            SetNormalForeground(element, colour);
            SetDisabledBackground(element);
            SetDisabledForeground(element);
            SetPressedBackground(element, colour);
            SetHoveredBackground(element, colour);
            SetHoveredBorder(element, colour);
            // IsDarkTheme is true in the dark shade, or for a blue button that is enabled at the
            // moment of this call. It is not re-evaluated if IsEnabled changes later. For example,
            // a light-shade gray button gets false, and so does a light-shade blue button that is
            // disabled at call time.
            UIKit.SetIsDarkTheme(element, Shade == Theme.Kinds.Dark || (colour == Colour.Blue && element.IsEnabled));
        }

        /// <summary>
        /// Disabled text is black in both shades and for both colours, unlike the normal
        /// foreground, which follows shade and colour.
        /// </summary>
        private void SetDisabledForeground(UIElement element)
        {
            UIKit.SetDisabledForeground(element, Brushes.Black);
        }

        /// <summary>
        /// Checkboxes always use the blue palette. Only the normal border switches, between white
        /// in dark and black in light.
        /// </summary>
        public void SetCheckboxProperties(UIElement element)
        {
            UIKit.SetNormalBorder(element, Shade == Theme.Kinds.Dark ? Brushes.White : Brushes.Black);
            UIKit.SetHoverBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButtonHovered : LightThemeBlueButtonHovered);
            UIKit.SetHoverBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueHoverBorder : LightThemeBlueHoverBorder);
            UIKit.SetCheckedBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButton : LightThemeBlueButton);
        }

        /// <summary>
        /// Radio buttons use the blue palette, and the hover border and hover colour are the same
        /// brush as the background. In the light shade the border is the lighter blue that the
        /// light palette uses for hover.
        /// </summary>
        public void SetRadioButtonProperties(UIElement element)
        {
            UIKit.SetRadioButtonBackgroundColor(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButton : LightThemeBlueButton);
            UIKit.SetHoverBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButton : LightThemeBlueButton);
            UIKit.SetRadioButtonBorderColor(element, Shade == Theme.Kinds.Dark ? Brushes.White : LightThemeBlueButtonHovered);
            UIKit.SetRadioButtonHoverColor(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButton : LightThemeBlueButton);
            UIKit.SetRadioButtonForegroundColor(element, Shade == Theme.Kinds.Dark ? DarkThemeNormalForeground : LightThemeNormalForeground);
        }

        /// <summary>
        /// The pressed border takes the focused brush, which is blue in both shades. Light normal
        /// and disabled borders share the same translucent gray, so in the light shade the border
        /// differs only on hover and press.
        /// </summary>
        public void SetTextBoxProperties(UIElement element)
        {
            UIKit.SetPressedBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeFocusedBorder : LightThemeFocusedBorder);
            UIKit.SetDisabledBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeDisabledBorder : LightThemeDisabledBorder);
            UIKit.SetHoverBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeHoverBorder : LightThemeHoverBorder);
            UIKit.SetNormalBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeNormalBorder : LightThemeNormalBorder);
            UIKit.SetNormalForeground(element, Shade == Theme.Kinds.Dark ? DarkThemeNormalForeground : LightThemeNormalForeground);
        }

        /// <summary>
        /// The disabled background always comes from the gray palette, whatever Colour the button
        /// has.
        /// </summary>
        public void SetDisabledBackground(UIElement element)
        {
            UIKit.SetDisabledBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeGrayButtonDisabled : LightThemeGrayButtonDisabled);
        }

        /// <summary>
        /// This tests for Blue while the other setters test for Gray, so the two tests agree only
        /// for the declared values. Blue text is white in both shades; gray text is white in dark
        /// and black in light.
        /// </summary>
        public void SetNormalForeground(UIElement element, Colour colour)
        {
            if (colour == Colour.Blue)
            {
                UIKit.SetNormalForeground(element, Brushes.White);
            }
            else
            {
                UIKit.SetNormalForeground(element, Shade == Theme.Kinds.Dark ? Brushes.White : Brushes.Black);
            }
        }

        /// <summary>
        /// Gray pressed backgrounds are darker than the gray normal ones: 77 against 128 in dark,
        /// and 153 against 194 in light.
        /// </summary>
        public void SetPressedBackground(UIElement element, Colour colour)
        {
            if (colour == Colour.Gray)
            {
                UIKit.SetPressedBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeGrayButtonPressed : LightThemeGrayButtonDressed);
            }
            else
            {
                UIKit.SetPressedBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButtonPressed : LightThemeBlueButtonPressed);
            }
        }

        /// <summary>
        /// Light blue hover (26,156,255) is the dark-shade normal blue, and dark blue hover
        /// (0,120,215) is the light-shade normal blue. Hovering a blue button therefore shows the
        /// other shade's base colour. Gray hover brushes hold the same RGB as the gray normal
        /// brushes in both shades.
        /// </summary>
        public void SetHoveredBackground(UIElement element, Colour colour)
        {
            if (colour == Colour.Gray)
            {
                UIKit.SetHoverBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeGrayButtonHovered : LightThemeGrayButtonHovered);
            }
            else
            {
                UIKit.SetHoverBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButtonHovered : LightThemeBlueButtonHovered);
            }
        }

        /// <summary>
        /// Gray hover borders stand apart from the gray normal border: 204 against 128 in dark, and
        /// 128 against 194 in light.
        /// </summary>
        public void SetHoveredBorder(UIElement element, Colour colour)
        {
            if (colour == Colour.Gray)
            {
                UIKit.SetHoverBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeGrayHoverBorder : LightThemeGrayHoverBorder);
            }
            else
            {
                UIKit.SetHoverBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueHoverBorder : LightThemeBlueHoverBorder);
            }
        }

        /// <summary>
        /// Background and border get the same brush, so the border blends into the fill until a
        /// hover border replaces it.
        /// </summary>
        public void SetDefault(UIElement element, Colour colour)
        {
            if (colour == Colour.Gray)
            {
                UIKit.SetNormalBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeGrayButton : LightThemeGrayButton);
                UIKit.SetNormalBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeGrayButton : LightThemeGrayButton);
            }
            else
            {
                UIKit.SetNormalBackground(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButton : LightThemeBlueButton);
                UIKit.SetNormalBorder(element, Shade == Theme.Kinds.Dark ? DarkThemeBlueButton : LightThemeBlueButton);
            }
        }

        /// <summary>
        /// The brushes are static, so every helper instance and every styled element share the same
        /// brush objects. Dark gray normal, hovered and disabled all hold RGB 128.
        /// </summary>
        private static Brush DarkThemeGrayButton = new SolidColorBrush(Color.FromRgb(128, 128, 128));
        private static Brush LightThemeGrayButton = new SolidColorBrush(Color.FromRgb(194, 194, 194));
        private static Brush DarkThemeBlueButton = new SolidColorBrush(Color.FromRgb(26, 156, 255));
        /// <summary>
        /// This is the only brush reachable from outside the class. Reassigning the field changes
        /// what later calls hand out, not the brush objects already given to elements.
        /// </summary>
        public static Brush LightThemeBlueButton = new SolidColorBrush(Color.FromRgb(0, 120, 215));
        private static Brush DarkThemeGrayButtonHovered = new SolidColorBrush(Color.FromRgb(128, 128, 128));
        private static Brush LightThemeGrayButtonHovered = new SolidColorBrush(Color.FromRgb(194, 194, 194));
        private static Brush DarkThemeBlueButtonHovered = new SolidColorBrush(Color.FromRgb(0, 120, 215));
        private static Brush LightThemeBlueButtonHovered = new SolidColorBrush(Color.FromRgb(26, 156, 255));
        private static Brush DarkThemeGrayButtonPressed = new SolidColorBrush(Color.FromRgb(77, 77, 77));
        private static Brush LightThemeGrayButtonDressed = new SolidColorBrush(Color.FromRgb(153, 153, 153));
        private static Brush DarkThemeBlueButtonPressed = new SolidColorBrush(Color.FromRgb(0, 95, 168));
        private static Brush LightThemeBlueButtonPressed = new SolidColorBrush(Color.FromRgb(0, 112, 204));
        private static Brush DarkThemeGrayButtonDisabled = new SolidColorBrush(Color.FromRgb(128, 128, 128));
        private static Brush LightThemeGrayButtonDisabled = new SolidColorBrush(Color.FromRgb(217, 217, 217));
        private static Brush DarkThemeGrayHoverBorder = new SolidColorBrush(Color.FromRgb(204, 204, 204));
        private static Brush DarkThemeBlueHoverBorder = new SolidColorBrush(Color.FromRgb(102, 189, 255));
        private static Brush LightThemeBlueHoverBorder = new SolidColorBrush(Color.FromRgb(0, 95, 168));
        private static Brush LightThemeGrayHoverBorder = new SolidColorBrush(Color.FromRgb(128, 128, 128));
        /// <summary>
        /// Alpha 0x80 makes this a half-opaque white; the 0x55 borders below are about one-third
        /// opaque.
        /// </summary>
        private static Brush DarkThemeNormalBorder = new SolidColorBrush(Color.FromArgb(0x80, 255, 255, 255));
        private static Brush DarkThemeFocusedBorder = new SolidColorBrush(Color.FromRgb(26, 156, 255));
        private static Brush DarkThemeHoverBorder = new SolidColorBrush(Colors.White);
        private static Brush DarkThemeDisabledBorder = new SolidColorBrush(Color.FromArgb(0x55, 255, 255, 255));
        private static Brush LightThemeNormalBorder = new SolidColorBrush(Color.FromArgb(0x55, 51, 51, 51));
        private static Brush LightThemeFocusedBorder = new SolidColorBrush(Color.FromRgb(0, 120, 215));
        private static Brush LightThemeHoverBorder = new SolidColorBrush(Color.FromRgb(77, 77, 77));
        private static Brush LightThemeDisabledBorder = new SolidColorBrush(Color.FromArgb(0x55, 51, 51, 51));
        private static Brush LightThemeNormalForeground = new SolidColorBrush(Colors.Black);
        private static Brush DarkThemeNormalForeground = new SolidColorBrush(Colors.White);
    }
}
