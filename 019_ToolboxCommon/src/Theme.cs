/*
 * Holds one application-wide set of WPF styling values (brushes, icons, thicknesses, corner radii
 * and opacities) as dependency properties, and switches that set between a light and a dark
 * variant that follow the system color mode. The first read of Current creates the single shared
 * instance. It then pulls the LightTheme and DarkTheme objects out of a XAML resource dictionary,
 * including every nested merged dictionary, hooks a parameterless handler to the system theme
 * change event, and copies in the matching variant. Copying walks every public property backed by
 * a registered dependency property, Name and Kind included. It writes the source's effective value
 * into Current, so anything bound to Current's properties gets change notifications instead of
 * needing a new object. The copied Kind records which variant is active, and later notifications
 * for the same mode therefore do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>
    /// Deriving from DependencyObject lets each value be set from XAML, act as a binding source and
    /// raise change notifications. Instances play two roles: source themes loaded from the resource
    /// dictionary, and the single Current instance that copyFrom overwrites. The class is sealed,
    /// so Properties reflects exactly the set declared here. As with any DependencyObject, WPF's
    /// GetValue and SetValue check that the caller is on the thread that created the instance, so
    /// Current is usable only from that thread.
    /// </summary>
    public sealed class Theme : DependencyObject
    {
        #region properties
        /// <summary>
        /// Which built-in set an instance holds. None is KindProp's registered default, so a
        /// freshly created Current matches neither IsLight nor IsDark, and the first
        /// applyAppropriateTheme call always copies. Light and Dark are stamped onto the source
        /// themes by loadThemesDefinitions and reach Current only through copyFrom.
        /// </summary>
        public enum Kinds
        {
            /// <summary>
            /// Current also stays None when the matching source theme was not found, because
            /// copyFrom returns early on null and never touches Kind. Every later
            /// applyAppropriateTheme call then takes the copy branch again and again finds nothing
            /// to copy.
            /// </summary>
            None,
            Light,
            Dark,
        }
        /// <summary>
        /// The resource key of a loaded theme. It is registered without metadata, so it reads null
        /// until loadThemesDefinitions sets it. The property type is string, so SetValue throws if
        /// a Theme in the dictionary is stored under a key of another type. Because Name has a
        /// public wrapper, Properties picks it up and copyFrom carries the source's name into
        /// Current.
        /// </summary>
        public static DependencyProperty NameProp = DependencyProperty.Register(nameof(Name), typeof(string), typeof(Theme));
        /// <summary>
        /// Kind is also copied into Current by copyFrom. That copied value is what later lets
        /// applyAppropriateTheme skip re-copying the variant that is already applied. Default is
        /// Kinds.None.
        /// </summary>
        public static DependencyProperty KindProp = DependencyProperty.Register(nameof(Kind), typeof(Kinds), typeof(Theme), new PropertyMetadata(Kinds.None));

        /// <summary>
        /// First of the monochrome button values: normal background, border, bottom border,
        /// pressed, hovered and disabled backgrounds, disabled opacity and foreground. Like every
        /// wrapper here, it only forwards to GetValue and SetValue, so a change made by copyFrom
        /// reaches bindings through the dependency property system, not through this setter.
        /// </summary>
        public SolidColorBrush ButtonMonochromeNormalBackground
        {
            // The cast holds because the property is registered as SolidColorBrush, so SetValue
            // only ever stores a SolidColorBrush or null.
            get { return (SolidColorBrush)GetValue(ButtonMonochromeNormalBackgroundProp); }
            set { SetValue(ButtonMonochromeNormalBackgroundProp, value); }
        }
        /// <summary>
        /// The default is built once, when the static initializer runs: BrushConverter parses the
        /// string into a SolidColorBrush, and that one object becomes the default for every
        /// instance. Register checks the default against the property type at that moment, so a
        /// default of the wrong type throws during type initialization. A six-digit string such as
        /// #FEFEFE has no alpha digits and is fully opaque.
        /// </summary>
        public static DependencyProperty ButtonMonochromeNormalBackgroundProp = DependencyProperty.Register(nameof(ButtonMonochromeNormalBackground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#FEFEFE") as SolidColorBrush));

        /// <summary>
        /// Border of the monochrome button; see the next registration for how its default reads.
        /// </summary>
        public SolidColorBrush ButtonMonochromeBorder
        {
            get { return (SolidColorBrush)GetValue(ButtonMonochromeBorderProp); }
            set { SetValue(ButtonMonochromeBorderProp, value); }
        }
        /// <summary>
        /// Eight-digit strings put alpha first. #1A7C7C7C is gray 7C,7C,7C with alpha 0x1A = 26 of
        /// 255, about 10% opaque.
        /// </summary>
        public static DependencyProperty ButtonMonochromeBorderProp = DependencyProperty.Register(nameof(ButtonMonochromeBorder), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#1A7C7C7C") as SolidColorBrush));

        public SolidColorBrush ButtonMonochromeBottomBorder
        {
            get { return (SolidColorBrush)GetValue(ButtonMonochromeBottomBorderProp); }
            set { SetValue(ButtonMonochromeBottomBorderProp, value); }
        }
        /// <summary>
        /// #527C7C7C is the same gray at alpha 0x52 = 82, about 32%. With the defaults, the bottom
        /// edge is drawn roughly three times as dense as the 10% border above.
        /// </summary>
        public static DependencyProperty ButtonMonochromeBottomBorderProp = DependencyProperty.Register(nameof(ButtonMonochromeBottomBorder), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#527C7C7C") as SolidColorBrush));

        /// <summary>
        /// The pressed, hovered and disabled monochrome backgrounds all default to the same #FEFEFE
        /// as the normal background. Until a theme sets them, these states look the same as the
        /// normal fill.
        /// </summary>
        public SolidColorBrush ButtonPressedMonochromeBackground
        {
            get { return (SolidColorBrush)GetValue(ButtonPressedMonochromeBackgroundProp); }
            set { SetValue(ButtonPressedMonochromeBackgroundProp, value); }
        }
        /// <summary>
        /// This property is registered as Brush, not SolidColorBrush, and the converter result is
        /// passed without the as-cast. The default object is still the SolidColorBrush that
        /// BrushConverter produces from a color string, and that is what the wrapper's cast reads
        /// back.
        /// </summary>
        public static DependencyProperty ButtonPressedMonochromeBackgroundProp = DependencyProperty.Register(nameof(ButtonPressedMonochromeBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#FEFEFE")));

        public SolidColorBrush ButtonHoveredMonochromeBackground
        {
            get { return (SolidColorBrush)GetValue(ButtonHoveredMonochromeBackgroundProp); }
            set { SetValue(ButtonHoveredMonochromeBackgroundProp, value); }
        }
        /// <summary>
        /// Same registration pattern as the pressed background: Brush type, a converted #FEFEFE
        /// default, no as-cast.
        /// </summary>
        public static DependencyProperty ButtonHoveredMonochromeBackgroundProp = DependencyProperty.Register(nameof(ButtonHoveredMonochromeBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#FEFEFE")));

        public SolidColorBrush ButtonDisabledMonochromeBackground
        {
            get { return (SolidColorBrush)GetValue(ButtonDisabledMonochromeBackgroundProp); }
            set { SetValue(ButtonDisabledMonochromeBackgroundProp, value); }
        }
        /// <summary>
        /// Same pattern again. The disabled look therefore cannot come from this default fill
        /// alone; the separate opacity value below is the only default that differs.
        /// </summary>
        public static DependencyProperty ButtonDisabledMonochromeBackgroundProp = DependencyProperty.Register(nameof(ButtonDisabledMonochromeBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#FEFEFE")));

        /// <summary>
        /// Opacity for the disabled monochrome button on WPF's 0-to-1 scale, 0.3 by default. The
        /// blue button's counterpart is 0.5.
        /// </summary>
        public double ButtonDisabledMonochromeOpacity
        {
            get { return (double)GetValue(ButtonDisabledMonochromeOpacityProp); }
            set { SetValue(ButtonDisabledMonochromeOpacityProp, value); }
        }
        /// <summary>
        /// The literal must be a double (0.3d). Register rejects a default whose boxed type is not
        /// double, so an int literal such as 1 would throw while Theme's statics initialize.
        /// </summary>
        public static DependencyProperty ButtonDisabledMonochromeOpacityProp = DependencyProperty.Register(nameof(ButtonDisabledMonochromeOpacity), typeof(double), typeof(Theme),
                new PropertyMetadata(0.3d));

        /// <summary>
        /// Text on the monochrome button, opaque black by default.
        /// </summary>
        public SolidColorBrush ButtonMonochromeForeground
        {
            get { return (SolidColorBrush)GetValue(ButtonMonochromeForegroundProp); }
            set { SetValue(ButtonMonochromeForegroundProp, value); }
        }
        public static DependencyProperty ButtonMonochromeForegroundProp = DependencyProperty.Register(nameof(ButtonMonochromeForeground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#000000") as SolidColorBrush));


        /// <summary>
        /// Blue button values follow the monochrome layout, plus a separate hovered border and
        /// hovered bottom border.
        /// </summary>
        public SolidColorBrush ButtonBlueNormalBackground
        {
            get { return (SolidColorBrush)GetValue(ButtonBlueNormalBackgroundProp); }
            set { SetValue(ButtonBlueNormalBackgroundProp, value); }
        }
        /// <summary>
        /// Opaque #2667C0. The disabled blue background defaults to the same value, so among the
        /// defaults only ButtonDisabledBlueOpacity (0.5) tells the two states apart.
        /// </summary>
        public static DependencyProperty ButtonBlueNormalBackgroundProp = DependencyProperty.Register(nameof(ButtonBlueNormalBackground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#2667C0") as SolidColorBrush));

        public SolidColorBrush ButtonBlueBorder
        {
            get { return (SolidColorBrush)GetValue(ButtonBlueBorderProp); }
            set { SetValue(ButtonBlueBorderProp, value); }
        }
        /// <summary>
        /// #3183CB is also the default of ButtonPressedBlueBackground, LinkButtonPressed and
        /// CheckboxCheckedPressedBackground. Each registration converts its own string into its own
        /// brush object, so changing one never changes the others.
        /// </summary>
        public static DependencyProperty ButtonBlueBorderProp = DependencyProperty.Register(nameof(ButtonBlueBorder), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#3183CB") as SolidColorBrush));

        public SolidColorBrush ButtonHoveredBlueBorder
        {
            get { return (SolidColorBrush)GetValue(ButtonHoveredBlueBorderProp); }
            set { SetValue(ButtonHoveredBlueBorderProp, value); }
        }
        /// <summary>
        /// Hovered border #4CC1FF; RadioButtonBackgroundColor defaults to the same color.
        /// </summary>
        public static DependencyProperty ButtonHoveredBlueBorderProp = DependencyProperty.Register(nameof(ButtonHoveredBlueBorder), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#4CC1FF") as SolidColorBrush));

        public SolidColorBrush ButtonBlueBottomBorder
        {
            get { return (SolidColorBrush)GetValue(ButtonBlueBottomBorderProp); }
            set { SetValue(ButtonBlueBottomBorderProp, value); }
        }
        /// <summary>
        /// Bottom border #12335F, opaque, darker than the #3183CB side border.
        /// </summary>
        public static DependencyProperty ButtonBlueBottomBorderProp = DependencyProperty.Register(nameof(ButtonBlueBottomBorder), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#12335F") as SolidColorBrush));

        public SolidColorBrush ButtonHoveredBlueBottomBorder
        {
            get { return (SolidColorBrush)GetValue(ButtonHoveredBlueBottomBorderProp); }
            set { SetValue(ButtonHoveredBlueBottomBorderProp, value); }
        }
        /// <summary>
        /// Hovered bottom border #3F9ED0, opaque.
        /// </summary>
        public static DependencyProperty ButtonHoveredBlueBottomBorderProp = DependencyProperty.Register(nameof(ButtonHoveredBlueBottomBorder), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#3F9ED0") as SolidColorBrush));

        public SolidColorBrush ButtonPressedBlueBackground
        {
            get { return (SolidColorBrush)GetValue(ButtonPressedBlueBackgroundProp); }
            set { SetValue(ButtonPressedBlueBackgroundProp, value); }
        }
        /// <summary>
        /// Pressed background, same color as the normal blue border.
        /// </summary>
        public static DependencyProperty ButtonPressedBlueBackgroundProp = DependencyProperty.Register(nameof(ButtonPressedBlueBackground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#3183CB") as SolidColorBrush));

        public SolidColorBrush ButtonHoveredBlueBackground
        {
            get { return (SolidColorBrush)GetValue(ButtonHoveredBlueBackgroundProp); }
            set { SetValue(ButtonHoveredBlueBackgroundProp, value); }
        }
        /// <summary>
        /// #2A75C4 also appears as the LinkButtonHover and CheckboxCheckedHoverBackground defaults,
        /// again as separate brush objects.
        /// </summary>
        public static DependencyProperty ButtonHoveredBlueBackgroundProp = DependencyProperty.Register(nameof(ButtonHoveredBlueBackground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#2A75C4") as SolidColorBrush));

        public SolidColorBrush ButtonDisabledBlueBackground
        {
            get { return (SolidColorBrush)GetValue(ButtonDisabledBlueBackgroundProp); }
            set { SetValue(ButtonDisabledBlueBackgroundProp, value); }
        }
        public static DependencyProperty ButtonDisabledBlueBackgroundProp = DependencyProperty.Register(nameof(ButtonDisabledBlueBackground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#2667C0") as SolidColorBrush));

        /// <summary>
        /// Disabled blue opacity, 0.5.
        /// </summary>
        public double ButtonDisabledBlueOpacity
        {
            get { return (double)GetValue(ButtonDisabledBlueOpacityProp); }
            set { SetValue(ButtonDisabledBlueOpacityProp, value); }
        }
        /// <summary>
        /// Kept as a double literal (0.5d) for the same reason as the monochrome opacity
        /// registration.
        /// </summary>
        public static DependencyProperty ButtonDisabledBlueOpacityProp = DependencyProperty.Register(nameof(ButtonDisabledBlueOpacity), typeof(double), typeof(Theme),
                new PropertyMetadata(0.5d));

        public SolidColorBrush ButtonBlueForeground
        {
            get { return (SolidColorBrush)GetValue(ButtonBlueForegroundProp); }
            set { SetValue(ButtonBlueForegroundProp, value); }
        }
        /// <summary>
        /// White text on the blue button by default.
        /// </summary>
        public static DependencyProperty ButtonBlueForegroundProp = DependencyProperty.Register(nameof(ButtonBlueForeground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#FFFFFF") as SolidColorBrush));


        /// <summary>
        /// Border of the color button, defaulting to translucent black.
        /// </summary>
        public SolidColorBrush ShowColorButtonBorder
        {
            get { return (SolidColorBrush)GetValue(ShowColorButtonBorderProp); }
            set { SetValue(ShowColorButtonBorderProp, value); }
        }

        /// <summary>
        /// #33000000 is black at alpha 0x33 = 51, about 20% opacity.
        /// </summary>
        public static DependencyProperty ShowColorButtonBorderProp = DependencyProperty.Register(nameof(ShowColorButtonBorder), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#33000000") as SolidColorBrush));



        /// <summary>
        /// Day button foregrounds: selected defaults to black, unselected to white. copyFrom reads
        /// effective values, so a theme that sets only one of them still gives Current the
        /// registered default for the other.
        /// </summary>
        public SolidColorBrush SelectedDayButtonForeground
        {
            get { return (SolidColorBrush)GetValue(SelectedDayButtonForegroundProp); }
            set { SetValue(SelectedDayButtonForegroundProp, value); }
        }
        public static DependencyProperty SelectedDayButtonForegroundProp = DependencyProperty.Register(nameof(SelectedDayButtonForeground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#000000") as SolidColorBrush));

        public SolidColorBrush UnselectedDayButtonForeground
        {
            get { return (SolidColorBrush)GetValue(UnselectedDayButtonForegroundProp); }
            set { SetValue(UnselectedDayButtonForegroundProp, value); }
        }
        public static DependencyProperty UnselectedDayButtonForegroundProp = DependencyProperty.Register(nameof(UnselectedDayButtonForeground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#FFFFFF") as SolidColorBrush));


        /// <summary>
        /// Typed as Brush, unlike the SolidColorBrush day foregrounds, so a theme may assign a
        /// gradient or other brush here. The wrapper casts to Brush, which every stored value
        /// satisfies.
        /// </summary>
        public Brush SelectedDayBorderBrush
        {
            get { return (Brush)GetValue(SelectedDayBorderBrushProp); }
            set { SetValue(SelectedDayBorderBrushProp, value); }
        }
        /// <summary>
        /// #0DFFFFFF is white at alpha 0x0D = 13, about 5%.
        /// </summary>
        public static DependencyProperty SelectedDayBorderBrushProp = DependencyProperty.Register(nameof(SelectedDayBorderBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0DFFFFFF") as SolidColorBrush));

        /// <summary>
        /// The link button wrappers read with as Brush instead of a cast, so a non-Brush value
        /// would come back as null rather than throw. With the Brush registration type, SetValue
        /// already refuses such values, so both forms return the same thing.
        /// </summary>
        public Brush LinkButtonNormal
        {
            get { return GetValue(LinkButtonNormalProp) as Brush; }
            set { SetValue(LinkButtonNormalProp, value); }
        }
        /// <summary>
        /// Lowercase hex is parsed the same as uppercase; this is the same opaque color as the
        /// #0078D7 defaults further down.
        /// </summary>
        public static DependencyProperty LinkButtonNormalProp = DependencyProperty.Register(nameof(LinkButtonNormal), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078d7")));

        /// <summary>
        /// Hover and pressed reuse #2A75C4 and #3183CB from the blue button values.
        /// </summary>
        public Brush LinkButtonHover
        {
            get { return GetValue(LinkButtonHoverProp) as Brush; }
            set { SetValue(LinkButtonHoverProp, value); }
        }
        public static DependencyProperty LinkButtonHoverProp = DependencyProperty.Register(nameof(LinkButtonHover), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#2A75C4")));

        public Brush LinkButtonPressed
        {
            get { return GetValue(LinkButtonPressedProp) as Brush; }
            set { SetValue(LinkButtonPressedProp, value); }
        }
        public static DependencyProperty LinkButtonPressedProp = DependencyProperty.Register(nameof(LinkButtonPressed), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#3183CB")));

        /// <summary>
        /// Disabled link color #bdbdbd, opaque. CheckboxCheckedDisabledBackground uses the same
        /// color in uppercase.
        /// </summary>
        public Brush LinkButtonDisabled
        {
            get { return GetValue(LinkButtonDisabledProp) as Brush; }
            set { SetValue(LinkButtonDisabledProp, value); }
        }
        public static DependencyProperty LinkButtonDisabledProp = DependencyProperty.Register(nameof(LinkButtonDisabled), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#bdbdbd")));

        /// <summary>
        /// Close button brushes: background transparent when idle, #B63929 on hover and #FF9999
        /// when pressed; foreground black normally and white on hover. There is no pressed or
        /// disabled foreground here, unlike the title button set below.
        /// </summary>
        public Brush CloseButtonBackNormal
        {
            get { return GetValue(CloseButtonBackNormalProp) as Brush; }
            set { SetValue(CloseButtonBackNormalProp, value); }
        }
        /// <summary>
        /// Brushes.Transparent is a predefined brush object shared across the process, so this
        /// default allocates nothing new.
        /// </summary>
        public static DependencyProperty CloseButtonBackNormalProp = DependencyProperty.Register(nameof(CloseButtonBackNormal), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Transparent));

        public Brush CloseButtonBackHover
        {
            get { return GetValue(CloseButtonBackHoverProp) as Brush; }
            set { SetValue(CloseButtonBackHoverProp, value); }
        }
        public static DependencyProperty CloseButtonBackHoverProp = DependencyProperty.Register(nameof(CloseButtonBackHover), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#B63929")));

        public Brush CloseButtonBackPressed
        {
            get { return GetValue(CloseButtonBackPressedProp) as Brush; }
            set { SetValue(CloseButtonBackPressedProp, value); }
        }
        /// <summary>
        /// In a six-digit string the first pair is red, not alpha, so #FF9999 is fully opaque.
        /// </summary>
        public static DependencyProperty CloseButtonBackPressedProp = DependencyProperty.Register(nameof(CloseButtonBackPressed), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#FF9999")));

        public Brush CloseButtonForegroundNormal
        {
            get { return GetValue(CloseButtonForegroundNormalProp) as Brush; }
            set { SetValue(CloseButtonForegroundNormalProp, value); }
        }
        public static DependencyProperty CloseButtonForegroundNormalProp = DependencyProperty.Register(nameof(CloseButtonForegroundNormal), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Black));

        public Brush CloseButtonForegroundHover
        {
            get { return GetValue(CloseButtonForegroundHoverProp) as Brush; }
            set { SetValue(CloseButtonForegroundHoverProp, value); }
        }
        public static DependencyProperty CloseButtonForegroundHoverProp = DependencyProperty.Register(nameof(CloseButtonForegroundHover), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.White));

        /// <summary>
        /// Title button set: background transparent normally and #F3F3F3 for hover, pressed and
        /// disabled alike. Every foreground state defaults to Brushes.Black, so with the defaults
        /// the states differ only in background, and hover, pressed and disabled look identical.
        /// </summary>
        public Brush TitleButtonBackNormal
        {
            get { return GetValue(TitleButtonBackNormalProp) as Brush; }
            set { SetValue(TitleButtonBackNormalProp, value); }
        }
        public static DependencyProperty TitleButtonBackNormalProp = DependencyProperty.Register(nameof(TitleButtonBackNormal), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Transparent));

        public Brush TitleButtonBackHover
        {
            get { return GetValue(TitleButtonBackHoverProp) as Brush; }
            set { SetValue(TitleButtonBackHoverProp, value); }
        }
        public static DependencyProperty TitleButtonBackHoverProp = DependencyProperty.Register(nameof(TitleButtonBackHover), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#F3F3F3")));

        public Brush TitleButtonBackPressed
        {
            get { return GetValue(TitleButtonBackPressedProp) as Brush; }
            set { SetValue(TitleButtonBackPressedProp, value); }
        }
        public static DependencyProperty TitleButtonBackPressedProp = DependencyProperty.Register(nameof(TitleButtonBackPressed), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#F3F3F3")));

        public Brush TitleButtonBackDisabled
        {
            get { return GetValue(TitleButtonBackDisabledProp) as Brush; }
            set { SetValue(TitleButtonBackDisabledProp, value); }
        }
        public static DependencyProperty TitleButtonBackDisabledProp = DependencyProperty.Register(nameof(TitleButtonBackDisabled), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#F3F3F3")));


        /// <summary>
        /// Title button foregrounds: all four states below default to black.
        /// </summary>
        public Brush TitleButtonForegroundNormal
        {
            get { return GetValue(TitleButtonForegroundNormalProp) as Brush; }
            set { SetValue(TitleButtonForegroundNormalProp, value); }
        }
        public static DependencyProperty TitleButtonForegroundNormalProp = DependencyProperty.Register(nameof(TitleButtonForegroundNormal), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Black));
        public Brush TitleButtonForegroundHover
        {
            get { return GetValue(TitleButtonForegroundHoverProp) as Brush; }
            set { SetValue(TitleButtonForegroundHoverProp, value); }
        }
        public static DependencyProperty TitleButtonForegroundHoverProp = DependencyProperty.Register(nameof(TitleButtonForegroundHover), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Black));

        public Brush TitleButtonForegroundPressed
        {
            get { return GetValue(TitleButtonForegroundPressedProp) as Brush; }
            set { SetValue(TitleButtonForegroundPressedProp, value); }
        }
        public static DependencyProperty TitleButtonForegroundPressedProp = DependencyProperty.Register(nameof(TitleButtonForegroundPressed), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Black));

        public Brush TitleButtonForegroundDisabled
        {
            get { return GetValue(TitleButtonForegroundDisabledProp) as Brush; }
            set { SetValue(TitleButtonForegroundDisabledProp, value); }
        }
        public static DependencyProperty TitleButtonForegroundDisabledProp = DependencyProperty.Register(nameof(TitleButtonForegroundDisabled), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Checkbox geometry. The unchecked border is 1 on all four sides, from the uniform
        /// Thickness constructor. The checked border is 0, so with the defaults the filled box has
        /// no outline.
        /// </summary>
        public Thickness CheckboxBorderThickness
        {
            get { return (Thickness)GetValue(CheckboxBorderThicknessProp); }
            set { SetValue(CheckboxBorderThicknessProp, value); }
        }
        /// <summary>
        /// Thickness is a struct. GetValue returns it boxed and the wrapper's cast unboxes a copy,
        /// so changing the returned value does not alter the stored one.
        /// </summary>
        public static DependencyProperty CheckboxBorderThicknessProp = DependencyProperty.Register(nameof(CheckboxBorderThickness), typeof(Thickness), typeof(Theme),
                                                new PropertyMetadata(new Thickness(1)));

        public Thickness CheckboxBorderCheckedThickness
        {
            get { return (Thickness)GetValue(CheckboxBorderCheckedThicknessProp); }
            set { SetValue(CheckboxBorderCheckedThicknessProp, value); }
        }
        public static DependencyProperty CheckboxBorderCheckedThicknessProp = DependencyProperty.Register(nameof(CheckboxBorderCheckedThickness), typeof(Thickness), typeof(Theme),
                                                new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Corner radius as a plain double, 4 by default.
        /// </summary>
        public double CheckboxBorderRadius
        {
            get { return (double)GetValue(CheckboxBorderRadiusProp); }
            set { SetValue(CheckboxBorderRadiusProp, value); }
        }
        /// <summary>
        /// 4d rather than 4 keeps the boxed default a double, which Register's type check requires.
        /// </summary>
        public static DependencyProperty CheckboxBorderRadiusProp = DependencyProperty.Register(nameof(CheckboxBorderRadius), typeof(double), typeof(Theme),
                                                new PropertyMetadata(4d));

        /// <summary>
        /// Checked box fill per state: #2667C0 normal, #2A75C4 hover, #3183CB pressed, #BDBDBD
        /// disabled. These are the same values the blue button and link defaults use.
        /// </summary>
        public Brush CheckboxCheckedBackground
        {
            get { return (Brush)GetValue(CheckboxCheckedBackgroundProp); }
            set { SetValue(CheckboxCheckedBackgroundProp, value); }
        }
        public static DependencyProperty CheckboxCheckedBackgroundProp = DependencyProperty.Register(nameof(CheckboxCheckedBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#2667C0") as SolidColorBrush));

        public Brush CheckboxCheckedHoverBackground
        {
            get { return (Brush)GetValue(CheckboxCheckedHoverBackgroundProp); }
            set { SetValue(CheckboxCheckedHoverBackgroundProp, value); }
        }
        public static DependencyProperty CheckboxCheckedHoverBackgroundProp = DependencyProperty.Register(nameof(CheckboxCheckedHoverBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#2A75C4") as SolidColorBrush));

        public Brush CheckboxCheckedPressedBackground
        {
            get { return (Brush)GetValue(CheckboxCheckedPressedBackgroundProp); }
            set { SetValue(CheckboxCheckedPressedBackgroundProp, value); }
        }
        public static DependencyProperty CheckboxCheckedPressedBackgroundProp = DependencyProperty.Register(nameof(CheckboxCheckedPressedBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#3183CB") as SolidColorBrush));

        public Brush CheckboxCheckedDisabledBackground
        {
            get { return (Brush)GetValue(CheckboxCheckedDisabledBackgroundProp); }
            set { SetValue(CheckboxCheckedDisabledBackgroundProp, value); }
        }
        public static DependencyProperty CheckboxCheckedDisabledBackgroundProp = DependencyProperty.Register(nameof(CheckboxCheckedDisabledBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#BDBDBD") as SolidColorBrush));

        /// <summary>
        /// Unchecked box fill: opaque #979797 normally, then translucent overlays on hover and
        /// pressed, and opaque #BDBDBD when disabled.
        /// </summary>
        public Brush CheckboxBackground
        {
            get { return (Brush)GetValue(CheckboxBackgroundProp); }
            set { SetValue(CheckboxBackgroundProp, value); }
        }
        public static DependencyProperty CheckboxBackgroundProp = DependencyProperty.Register(nameof(CheckboxBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#979797") as SolidColorBrush));

        public Brush CheckboxHoverBackground
        {
            get { return (Brush)GetValue(CheckboxHoverBackgroundProp); }
            set { SetValue(CheckboxHoverBackgroundProp, value); }
        }
        /// <summary>
        /// #267C7C7C is gray at alpha 0x26 = 38, about 15%.
        /// </summary>
        public static DependencyProperty CheckboxHoverBackgroundProp = DependencyProperty.Register(nameof(CheckboxHoverBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#267C7C7C") as SolidColorBrush));

        public Brush CheckboxPressedBackground
        {
            get { return (Brush)GetValue(CheckboxPressedBackgroundProp); }
            set { SetValue(CheckboxPressedBackgroundProp, value); }
        }
        /// <summary>
        /// #337C7C7C is the same gray at alpha 0x33 = 51, about 20%, so pressed reads slightly
        /// denser than hover.
        /// </summary>
        public static DependencyProperty CheckboxPressedBackgroundProp = DependencyProperty.Register(nameof(CheckboxPressedBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#337C7C7C") as SolidColorBrush));

        public Brush CheckboxDisabledBackground
        {
            get { return (Brush)GetValue(CheckboxDisabledBackgroundProp); }
            set { SetValue(CheckboxDisabledBackgroundProp, value); }
        }
        public static DependencyProperty CheckboxDisabledBackgroundProp = DependencyProperty.Register(nameof(CheckboxDisabledBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#BDBDBD") as SolidColorBrush));

        /// <summary>
        /// The check mark is white in all four states by default.
        /// </summary>
        public Brush CheckboxMarkForeground
        {
            get { return (Brush)GetValue(CheckboxMarkForegroundProp); }
            set { SetValue(CheckboxMarkForegroundProp, value); }
        }
        public static DependencyProperty CheckboxMarkForegroundProp = DependencyProperty.Register(nameof(CheckboxMarkForeground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.White));

        public Brush CheckboxMarkHoverForeground
        {
            get { return (Brush)GetValue(CheckboxMarkHoverForegroundProp); }
            set { SetValue(CheckboxMarkHoverForegroundProp, value); }
        }
        public static DependencyProperty CheckboxMarkHoverForegroundProp = DependencyProperty.Register(nameof(CheckboxMarkHoverForeground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.White));

        public Brush CheckboxMarkPressedForeground
        {
            get { return (Brush)GetValue(CheckboxMarkPressedForegroundProp); }
            set { SetValue(CheckboxMarkPressedForegroundProp, value); }
        }
        public static DependencyProperty CheckboxMarkPressedForegroundProp = DependencyProperty.Register(nameof(CheckboxMarkPressedForeground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.White));

        public Brush CheckboxMarkDisabledForeground
        {
            get { return (Brush)GetValue(CheckboxMarkDisabledForegroundProp); }
            set { SetValue(CheckboxMarkDisabledForegroundProp, value); }
        }
        public static DependencyProperty CheckboxMarkDisabledForegroundProp = DependencyProperty.Register(nameof(CheckboxMarkDisabledForeground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.White));

        /// <summary>
        /// Unchecked border: gray #0D7C7C7C at alpha 0x0D, about 5%, normally; transparent on hover
        /// and pressed; white when disabled.
        /// </summary>
        public Brush CheckboxBorder
        {
            get { return (Brush)GetValue(CheckboxBorderProp); }
            set { SetValue(CheckboxBorderProp, value); }
        }
        public static DependencyProperty CheckboxBorderProp = DependencyProperty.Register(nameof(CheckboxBorder), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0D7C7C7C") as SolidColorBrush));

        public Brush CheckboxHoverBorder
        {
            get { return (Brush)GetValue(CheckboxHoverBorderProp); }
            set { SetValue(CheckboxHoverBorderProp, value); }
        }
        public static DependencyProperty CheckboxHoverBorderProp = DependencyProperty.Register(nameof(CheckboxHoverBorder), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Transparent));

        public Brush CheckboxPressedBorder
        {
            get { return (Brush)GetValue(CheckboxPressedBorderProp); }
            set { SetValue(CheckboxPressedBorderProp, value); }
        }
        public static DependencyProperty CheckboxPressedBorderProp = DependencyProperty.Register(nameof(CheckboxPressedBorder), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Transparent));

        public Brush CheckboxDisabledBorder
        {
            get { return (Brush)GetValue(CheckboxDisabledBorderProp); }
            set { SetValue(CheckboxDisabledBorderProp, value); }
        }
        public static DependencyProperty CheckboxDisabledBorderProp = DependencyProperty.Register(nameof(CheckboxDisabledBorder), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.White));

        /// <summary>
        /// The foreground set mirrors the border set value for value: the same 5% gray, transparent
        /// on hover and pressed, and white when disabled.
        /// </summary>
        public Brush CheckboxForeground
        {
            get { return (Brush)GetValue(CheckboxForegroundProp); }
            set { SetValue(CheckboxForegroundProp, value); }
        }
        public static DependencyProperty CheckboxForegroundProp = DependencyProperty.Register(nameof(CheckboxForeground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0D7C7C7C") as SolidColorBrush));

        public Brush CheckboxHoverForeground
        {
            get { return (Brush)GetValue(CheckboxHoverForegroundProp); }
            set { SetValue(CheckboxHoverForegroundProp, value); }
        }
        public static DependencyProperty CheckboxHoverForegroundProp = DependencyProperty.Register(nameof(CheckboxHoverForeground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Transparent));

        public Brush CheckboxPressedForeground
        {
            get { return (Brush)GetValue(CheckboxPressedForegroundProp); }
            set { SetValue(CheckboxPressedForegroundProp, value); }
        }
        public static DependencyProperty CheckboxPressedForegroundProp = DependencyProperty.Register(nameof(CheckboxPressedForeground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.Transparent));

        public Brush CheckboxDisabledForeground
        {
            get { return (Brush)GetValue(CheckboxDisabledForegroundProp); }
            set { SetValue(CheckboxDisabledForegroundProp, value); }
        }
        public static DependencyProperty CheckboxDisabledForegroundProp = DependencyProperty.Register(nameof(CheckboxDisabledForeground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(Brushes.White));


        /// <summary>
        /// ComboBox values: every background and border state, and the separator below, default to
        /// the same opaque #0078D7. Until a theme gives them different values the states cannot be
        /// told apart. Only the popup background differs, defaulting to white.
        /// </summary>
        public Brush ComboBoxBackgroundNormal
        {
            get { return (Brush)GetValue(ComboBoxBackgroundNormalProp); }
            set { SetValue(ComboBoxBackgroundNormalProp, value); }
        }
        public static DependencyProperty ComboBoxBackgroundNormalProp = DependencyProperty.Register(nameof(ComboBoxBackgroundNormal), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));

        public Brush ComboBoxBorderNormal
        {
            get { return (Brush)GetValue(ComboBoxBorderNormalProp); }
            set { SetValue(ComboBoxBorderNormalProp, value); }
        }
        public static DependencyProperty ComboBoxBorderNormalProp = DependencyProperty.Register(nameof(ComboBoxBorderNormal), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));

        public Brush ComboBoxBackgroundOver
        {
            get { return (Brush)GetValue(ComboBoxBackgroundOverProp); }
            set { SetValue(ComboBoxBackgroundOverProp, value); }
        }
        public static DependencyProperty ComboBoxBackgroundOverProp = DependencyProperty.Register(nameof(ComboBoxBackgroundOver), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));

        public Brush ComboBoxBorderOver
        {
            get { return (Brush)GetValue(ComboBoxBorderOverProp); }
            set { SetValue(ComboBoxBorderOverProp, value); }
        }
        public static DependencyProperty ComboBoxBorderOverProp = DependencyProperty.Register(nameof(ComboBoxBorderOver), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));

        public Brush ComboBoxBackgroundPressed
        {
            get { return (Brush)GetValue(ComboBoxBackgroundPressedProp); }
            set { SetValue(ComboBoxBackgroundPressedProp, value); }
        }
        public static DependencyProperty ComboBoxBackgroundPressedProp = DependencyProperty.Register(nameof(ComboBoxBackgroundPressed), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));

        public Brush ComboBoxBorderPressed
        {
            get { return (Brush)GetValue(ComboBoxBorderPressedProp); }
            set { SetValue(ComboBoxBorderPressedProp, value); }
        }
        public static DependencyProperty ComboBoxBorderPressedProp = DependencyProperty.Register(nameof(ComboBoxBorderPressed), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));

        public Brush ComboBoxPopupBackground
        {
            get { return (Brush)GetValue(ComboBoxPopupBackgroundProp); }
            set { SetValue(ComboBoxPopupBackgroundProp, value); }
        }
        /// <summary>
        /// The only ComboBox default that is not #0078D7: opaque white for the drop-down popup.
        /// </summary>
        public static DependencyProperty ComboBoxPopupBackgroundProp = DependencyProperty.Register(nameof(ComboBoxPopupBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#FFFFFF") as SolidColorBrush));

        public Brush ComboboxSeparatorBackground
        {
            get { return (Brush)GetValue(ComboboxSeparatorBackgroundProp); }
            set { SetValue(ComboboxSeparatorBackgroundProp, value); }
        }
        public static DependencyProperty ComboboxSeparatorBackgroundProp = DependencyProperty.Register(nameof(ComboboxSeparatorBackground), typeof(Brush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));


        /// <summary>
        /// Icon sources are registered without metadata, so they read null until a theme defines
        /// them. copyFrom copies that null into Current too, clearing an icon the previous theme
        /// had set. List and grid view icons come in plain and Active pairs, as do the tab icons
        /// below.
        /// </summary>
        public ImageSource IconListView
        {
            get { return (ImageSource)GetValue(IconListViewProp); }
            set { SetValue(IconListViewProp, value); }
        }
        public static DependencyProperty IconListViewProp = DependencyProperty.Register(nameof(IconListView), typeof(ImageSource), typeof(Theme));


        public ImageSource IconGridView
        {
            get { return (ImageSource)GetValue(IconGridViewProp); }
            set { SetValue(IconGridViewProp, value); }
        }
        public static DependencyProperty IconGridViewProp = DependencyProperty.Register(nameof(IconGridView), typeof(ImageSource), typeof(Theme));


        public ImageSource IconListViewActive
        {
            get { return (ImageSource)GetValue(IconListViewActiveProp); }
            set { SetValue(IconListViewActiveProp, value); }
        }
        public static DependencyProperty IconListViewActiveProp = DependencyProperty.Register(nameof(IconListViewActive), typeof(ImageSource), typeof(Theme));


        public ImageSource IconGridViewActive
        {
            get { return (ImageSource)GetValue(IconGridViewActiveProp); }
            set { SetValue(IconGridViewActiveProp, value); }
        }
        public static DependencyProperty IconGridViewActiveProp = DependencyProperty.Register(nameof(IconGridViewActive), typeof(ImageSource), typeof(Theme));


        /// <summary>
        /// Background behind the barcode image.
        /// </summary>
        public SolidColorBrush BarcodeImageBackground
        {
            get { return (SolidColorBrush)GetValue(BarcodeImageBackgroundProp); }
            set { SetValue(BarcodeImageBackgroundProp, value); }
        }
        /// <summary>
        /// #08000000 is black at alpha 8 of 255, about 3%.
        /// </summary>
        public static DependencyProperty BarcodeImageBackgroundProp = DependencyProperty.Register(nameof(BarcodeImageBackground), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#08000000") as SolidColorBrush));




        /// <summary>
        /// Break-time, sort and notification icons: plain ImageSource values with no default, with
        /// the same null behavior as the view icons.
        /// </summary>
        public ImageSource BreakTimeCoffeeIcon
        {
            get { return (ImageSource)GetValue(BreakTimeCoffeeIconProp); }
            set { SetValue(BreakTimeCoffeeIconProp, value); }
        }
        public static DependencyProperty BreakTimeCoffeeIconProp = DependencyProperty.Register(nameof(BreakTimeCoffeeIcon), typeof(ImageSource), typeof(Theme));



        public ImageSource SortIcon
        {
            get { return (ImageSource)GetValue(SortIconProp); }
            set { SetValue(SortIconProp, value); }
        }
        public static DependencyProperty SortIconProp = DependencyProperty.Register(nameof(SortIcon), typeof(ImageSource), typeof(Theme));



        public ImageSource TakeBreakNotifIcon
        {
            get { return (ImageSource)GetValue(TakeBreakNotifIconProp); }
            set { SetValue(TakeBreakNotifIconProp, value); }
        }
        public static DependencyProperty TakeBreakNotifIconProp = DependencyProperty.Register(nameof(TakeBreakNotifIcon), typeof(ImageSource), typeof(Theme));



        public ImageSource EndBreakNotifIcon
        {
            get { return (ImageSource)GetValue(EndBreakNotifIconProp); }
            set { SetValue(EndBreakNotifIconProp, value); }
        }
        public static DependencyProperty EndBreakNotifIconProp = DependencyProperty.Register(nameof(EndBreakNotifIcon), typeof(ImageSource), typeof(Theme));



        /// <summary>
        /// Schedule panel fill and border both default to 5% white (#0DFFFFFF).
        /// </summary>
        public Brush TimeSchedulePanelBrush
        {
            get { return (Brush)GetValue(TimeSchedulePanelBrushProp); }
            set { SetValue(TimeSchedulePanelBrushProp, value); }
        }
        public static DependencyProperty TimeSchedulePanelBrushProp = DependencyProperty.Register(nameof(TimeSchedulePanelBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0DFFFFFF") as SolidColorBrush));


        public Brush TimeSchedulePanelBorder
        {
            get { return (Brush)GetValue(TimeSchedulePanelBorderProp); }
            set { SetValue(TimeSchedulePanelBorderProp, value); }
        }
        public static DependencyProperty TimeSchedulePanelBorderProp = DependencyProperty.Register(nameof(TimeSchedulePanelBorder), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0DFFFFFF") as SolidColorBrush));



        /// <summary>
        /// #14FFFFFF is white at alpha 0x14 = 20, about 8%.
        /// </summary>
        public Brush SubscriptionListItemPanelBackground
        {
            get { return (Brush)GetValue(SubscriptionListItemPanelBackgroundProp); }
            set { SetValue(SubscriptionListItemPanelBackgroundProp, value); }
        }
        public static DependencyProperty SubscriptionListItemPanelBackgroundProp = DependencyProperty.Register(nameof(SubscriptionListItemPanelBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#14FFFFFF") as SolidColorBrush));



        /// <summary>
        /// Trial banner fill and border share the 5% white default.
        /// </summary>
        public Brush TrialBannerBrush
        {
            get { return (Brush)GetValue(TrialBannerBrushProp); }
            set { SetValue(TrialBannerBrushProp, value); }
        }
        public static DependencyProperty TrialBannerBrushProp = DependencyProperty.Register(nameof(TrialBannerBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0DFFFFFF") as SolidColorBrush));



        public Brush TrialBannerBorder
        {
            get { return (Brush)GetValue(TrialBannerBorderProp); }
            set { SetValue(TrialBannerBorderProp, value); }
        }
        public static DependencyProperty TrialBannerBorderProp = DependencyProperty.Register(nameof(TrialBannerBorder), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0DFFFFFF") as SolidColorBrush));



        /// <summary>
        /// #08FFFFFF, white at alpha 8, about 3%.
        /// </summary>
        public Brush TechDialogBottomPanelBrush
        {
            get { return (Brush)GetValue(TechDialogBottomPanelBrushProp); }
            set { SetValue(TechDialogBottomPanelBrushProp, value); }
        }
        public static DependencyProperty TechDialogBottomPanelBrushProp = DependencyProperty.Register(nameof(TechDialogBottomPanelBrush), typeof(Brush), typeof(Theme),
                 new PropertyMetadata(new BrushConverter().ConvertFrom("#08FFFFFF") as SolidColorBrush));


        /// <summary>
        /// Popup menu: border is black at 10% (#1A000000), background is white at alpha 0xE6 = 230,
        /// about 90%.
        /// </summary>
        public Brush PopupMenuBorder
        {
            get { return (Brush)GetValue(PopupMenuBorderProp); }
            set { SetValue(PopupMenuBorderProp, value); }
        }
        public static DependencyProperty PopupMenuBorderProp = DependencyProperty.Register(nameof(PopupMenuBorder), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#1A000000") as SolidColorBrush));



        public Brush PopupMenuBackground
        {
            get { return (Brush)GetValue(PopupMenuBackgroundProp); }
            set { SetValue(PopupMenuBackgroundProp, value); }
        }
        public static DependencyProperty PopupMenuBackgroundProp = DependencyProperty.Register(nameof(PopupMenuBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#E6FFFFFF") as SolidColorBrush));


        /// <summary>
        /// No metadata: the highlight is null unless a theme sets it, and copying a theme that
        /// omits it clears Current's value.
        /// </summary>
        public Brush PopupMenuItemHighlight
        {
            get { return GetValue(PopupMenuItemHighlightProp) as Brush; }
            set { SetValue(PopupMenuItemHighlightProp, value); }
        }
        public static DependencyProperty PopupMenuItemHighlightProp = DependencyProperty.Register(nameof(PopupMenuItemHighlight), typeof(Brush), typeof(Theme));

        /// <summary>
        /// Background of the tool panel.
        /// </summary>
        public Brush ToolPanelBackground
        {
            get { return (Brush)GetValue(ToolPanelBackgroundProp); }
            set { SetValue(ToolPanelBackgroundProp, value); }
        }
        /// <summary>
        /// #80FFFFFF is white at alpha 0x80 = 128, just over 50%.
        /// </summary>
        public static DependencyProperty ToolPanelBackgroundProp = DependencyProperty.Register(nameof(ToolPanelBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#80FFFFFF") as SolidColorBrush));



        /// <summary>
        /// Radio button fill #4CC1FF, the same as the hovered blue border, with an opaque black
        /// border.
        /// </summary>
        public Brush RadioButtonBackgroundColor
        {
            get { return (Brush)GetValue(RadioButtonBackgroundColorProp); }
            set { SetValue(RadioButtonBackgroundColorProp, value); }
        }
        public static DependencyProperty RadioButtonBackgroundColorProp = DependencyProperty.Register(nameof(RadioButtonBackgroundColor), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#4CC1FF") as SolidColorBrush));



        public Brush RadioButtonBorderColor
        {
            get { return (Brush)GetValue(RadioButtonBorderColorProp); }
            set { SetValue(RadioButtonBorderColorProp, value); }
        }
        public static DependencyProperty RadioButtonBorderColorProp = DependencyProperty.Register(nameof(RadioButtonBorderColor), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#000000") as SolidColorBrush));



        /// <summary>
        /// The unchecked-disabled outer and inner brushes both default to opaque #7C7C7C. That is
        /// the same gray the translucent borders above use at low alpha, here at full alpha.
        /// </summary>
        public Brush RadioButtonUncheckedDisabledBrush
        {
            get { return (Brush)GetValue(RadioButtonUncheckedDisabledBrushProp); }
            set { SetValue(RadioButtonUncheckedDisabledBrushProp, value); }
        }
        public static DependencyProperty RadioButtonUncheckedDisabledBrushProp = DependencyProperty.Register(nameof(RadioButtonUncheckedDisabledBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#7C7C7C") as SolidColorBrush));



        public Brush RadioButtonInnerUncheckedDisabledBrush
        {
            get { return (Brush)GetValue(RadioButtonInnerUncheckedDisabledBrushProp); }
            set { SetValue(RadioButtonInnerUncheckedDisabledBrushProp, value); }
        }
        public static DependencyProperty RadioButtonInnerUncheckedDisabledBrushProp = DependencyProperty.Register(nameof(RadioButtonInnerUncheckedDisabledBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#7C7C7C") as SolidColorBrush));



        /// <summary>
        /// Countdown circle #FF0024 and the outside ring #CCCCCC, both opaque. BottomErrorBorder
        /// shares the #FF0024 value.
        /// </summary>
        public SolidColorBrush CountdownCircleBrush
        {
            get { return (SolidColorBrush)GetValue(CountdownCircleBrushProp); }
            set { SetValue(CountdownCircleBrushProp, value); }
        }
        public static DependencyProperty CountdownCircleBrushProp = DependencyProperty.Register(nameof(CountdownCircleBrush), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#FF0024") as SolidColorBrush));



        public SolidColorBrush OutsideCountdownCircleBrush
        {
            get { return (SolidColorBrush)GetValue(OutsideCountdownCircleBrushProp); }
            set { SetValue(OutsideCountdownCircleBrushProp, value); }
        }
        public static DependencyProperty OutsideCountdownCircleBrushProp = DependencyProperty.Register(nameof(OutsideCountdownCircleBrush), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#CCCCCC") as SolidColorBrush));


        /// <summary>
        /// Opaque white by default.
        /// </summary>
        public SolidColorBrush StateToolCircleBrush
        {
            get { return (SolidColorBrush)GetValue(StateToolCircleBrushProp); }
            set { SetValue(StateToolCircleBrushProp, value); }
        }
        public static DependencyProperty StateToolCircleBrushProp = DependencyProperty.Register(nameof(StateToolCircleBrush), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#FFFFFF") as SolidColorBrush));



        /// <summary>
        /// Typed as SolidColorBrush, so a theme can only assign a single-color brush here.
        /// </summary>
        public SolidColorBrush VisualizerBrush
        {
            get { return (SolidColorBrush)GetValue(VisualizerBrushProp); }
            set { SetValue(VisualizerBrushProp, value); }
        }
        /// <summary>
        /// #66000000 is black at alpha 0x66 = 102, 40%.
        /// </summary>
        public static DependencyProperty VisualizerBrushProp = DependencyProperty.Register(nameof(VisualizerBrush), typeof(SolidColorBrush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#66000000") as SolidColorBrush));



        /// <summary>
        /// Tab icons: each tab has a plain and an Active variant, all registered without defaults.
        /// A theme that leaves one out yields null for it in Current after copyFrom.
        /// </summary>
        public ImageSource TabSettingsIcon
        {
            get { return (ImageSource)GetValue(TabSettingsIconProp); }
            set { SetValue(TabSettingsIconProp, value); }
        }
        public static DependencyProperty TabSettingsIconProp = DependencyProperty.Register(nameof(TabSettingsIcon), typeof(ImageSource), typeof(Theme));



        public ImageSource TabSettingsIconActive
        {
            get { return (ImageSource)GetValue(TabSettingsIconActiveProp); }
            set { SetValue(TabSettingsIconActiveProp, value); }
        }
        public static DependencyProperty TabSettingsIconActiveProp = DependencyProperty.Register(nameof(TabSettingsIconActive), typeof(ImageSource), typeof(Theme));



        public ImageSource TabInfoIcon
        {
            get { return (ImageSource)GetValue(TabInfoIconProp); }
            set { SetValue(TabInfoIconProp, value); }
        }
        public static DependencyProperty TabInfoIconProp = DependencyProperty.Register(nameof(TabInfoIcon), typeof(ImageSource), typeof(Theme));



        public ImageSource TabInfoIconActive
        {
            get { return (ImageSource)GetValue(TabInfoIconActiveProp); }
            set { SetValue(TabInfoIconActiveProp, value); }
        }
        public static DependencyProperty TabInfoIconActiveProp = DependencyProperty.Register(nameof(TabInfoIconActive), typeof(ImageSource), typeof(Theme));



        public ImageSource TabAddIcon
        {
            get { return (ImageSource)GetValue(TabAddIconProp); }
            set { SetValue(TabAddIconProp, value); }
        }
        public static DependencyProperty TabAddIconProp = DependencyProperty.Register(nameof(TabAddIcon), typeof(ImageSource), typeof(Theme));



        public ImageSource TabAddIconActive
        {
            get { return (ImageSource)GetValue(TabAddIconActiveProp); }
            set { SetValue(TabAddIconActiveProp, value); }
        }
        public static DependencyProperty TabAddIconActiveProp = DependencyProperty.Register(nameof(TabAddIconActive), typeof(ImageSource), typeof(Theme));



        public ImageSource TabBarcodeIcon
        {
            get { return (ImageSource)GetValue(TabBarcodeIconProp); }
            set { SetValue(TabBarcodeIconProp, value); }
        }
        public static DependencyProperty TabBarcodeIconProp = DependencyProperty.Register(nameof(TabBarcodeIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabBarcodeIconActive
        {
            get { return (ImageSource)GetValue(TabBarcodeIconActiveProp); }
            set { SetValue(TabBarcodeIconActiveProp, value); }
        }
        public static DependencyProperty TabBarcodeIconActiveProp = DependencyProperty.Register(nameof(TabBarcodeIconActive), typeof(ImageSource), typeof(Theme));

        public ImageSource TabBreakTimeIcon
        {
            get { return (ImageSource)GetValue(TabBreakTimeIconProp); }
            set { SetValue(TabBreakTimeIconProp, value); }
        }
        public static DependencyProperty TabBreakTimeIconProp = DependencyProperty.Register(nameof(TabBreakTimeIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabBreakTimeIconActive
        {
            get { return (ImageSource)GetValue(TabBreakTimeIconActiveProp); }
            set { SetValue(TabBreakTimeIconActiveProp, value); }
        }
        public static DependencyProperty TabBreakTimeIconActiveProp = DependencyProperty.Register(nameof(TabBreakTimeIconActive), typeof(ImageSource), typeof(Theme));

        public ImageSource TabCleanDriveIcon
        {
            get { return (ImageSource)GetValue(TabCleanDriveIconProp); }
            set { SetValue(TabCleanDriveIconProp, value); }
        }
        public static DependencyProperty TabCleanDriveIconProp = DependencyProperty.Register(nameof(TabCleanDriveIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabCleanDriveIconActive
        {
            get { return (ImageSource)GetValue(TabCleanDriveIconActiveProp); }
            set { SetValue(TabCleanDriveIconActiveProp, value); }
        }
        public static DependencyProperty TabCleanDriveIconActiveProp = DependencyProperty.Register(nameof(TabCleanDriveIconActive), typeof(ImageSource), typeof(Theme));


        public ImageSource TabImageIcon
        {
            get { return (ImageSource)GetValue(TabImageIconProp); }
            set { SetValue(TabImageIconProp, value); }
        }
        public static DependencyProperty TabImageIconProp = DependencyProperty.Register(nameof(TabImageIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabImageIconActive
        {
            get { return (ImageSource)GetValue(TabImageIconActiveProp); }
            set { SetValue(TabImageIconActiveProp, value); }
        }
        public static DependencyProperty TabImageIconActiveProp = DependencyProperty.Register(nameof(TabImageIconActive), typeof(ImageSource), typeof(Theme));

        public ImageSource TabDragDropIcon
        {
            get { return (ImageSource)GetValue(TabDragDropIconProp); }
            set { SetValue(TabDragDropIconProp, value); }
        }
        public static DependencyProperty TabDragDropIconProp = DependencyProperty.Register(nameof(TabDragDropIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabDragDropIconActive
        {
            get { return (ImageSource)GetValue(TabDragDropIconActiveProp); }
            set { SetValue(TabDragDropIconActiveProp, value); }
        }
        public static DependencyProperty TabDragDropIconActiveProp = DependencyProperty.Register(nameof(TabDragDropIconActive), typeof(ImageSource), typeof(Theme));


        public ImageSource TabProgressIcon
        {
            get { return (ImageSource)GetValue(TabProgressIconProp); }
            set { SetValue(TabProgressIconProp, value); }
        }
        public static DependencyProperty TabProgressIconProp = DependencyProperty.Register(nameof(TabProgressIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabProgressIconActive
        {
            get { return (ImageSource)GetValue(TabProgressIconActiveProp); }
            set { SetValue(TabProgressIconActiveProp, value); }
        }
        public static DependencyProperty TabProgressIconActiveProp = DependencyProperty.Register(nameof(TabProgressIconActive), typeof(ImageSource), typeof(Theme));


        public ImageSource TabMeasureColorIcon
        {
            get { return (ImageSource)GetValue(TabMeasureColorIconProp); }
            set { SetValue(TabMeasureColorIconProp, value); }
        }
        public static DependencyProperty TabMeasureColorIconProp = DependencyProperty.Register(nameof(TabMeasureColorIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabMeasureColorIconActive
        {
            get { return (ImageSource)GetValue(TabMeasureColorIconActiveProp); }
            set { SetValue(TabMeasureColorIconActiveProp, value); }
        }
        public static DependencyProperty TabMeasureColorIconActiveProp = DependencyProperty.Register(nameof(TabMeasureColorIconActive), typeof(ImageSource), typeof(Theme));


        public ImageSource TabMonitorIcon
        {
            get { return (ImageSource)GetValue(TabMonitorIconProp); }
            set { SetValue(TabMonitorIconProp, value); }
        }
        public static DependencyProperty TabMonitorIconProp = DependencyProperty.Register(nameof(TabMonitorIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabMonitorIconActive
        {
            get { return (ImageSource)GetValue(TabMonitorIconActiveProp); }
            set { SetValue(TabMonitorIconActiveProp, value); }
        }
        public static DependencyProperty TabMonitorIconActiveProp = DependencyProperty.Register(nameof(TabMonitorIconActive), typeof(ImageSource), typeof(Theme));


        public ImageSource TabRecordAudioIcon
        {
            get { return (ImageSource)GetValue(TabRecordAudioIconProp); }
            set { SetValue(TabRecordAudioIconProp, value); }
        }
        public static DependencyProperty TabRecordAudioIconProp = DependencyProperty.Register(nameof(TabRecordAudioIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabRecordAudioIconActive
        {
            get { return (ImageSource)GetValue(TabRecordAudioIconActiveProp); }
            set { SetValue(TabRecordAudioIconActiveProp, value); }
        }
        public static DependencyProperty TabRecordAudioIconActiveProp = DependencyProperty.Register(nameof(TabRecordAudioIconActive), typeof(ImageSource), typeof(Theme));


        public ImageSource TabSleepTimerIcon
        {
            get { return (ImageSource)GetValue(TabSleepTimerIconProp); }
            set { SetValue(TabSleepTimerIconProp, value); }
        }
        public static DependencyProperty TabSleepTimerIconProp = DependencyProperty.Register(nameof(TabSleepTimerIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabSleepTimerIconActive
        {
            get { return (ImageSource)GetValue(TabSleepTimerIconActiveProp); }
            set { SetValue(TabSleepTimerIconActiveProp, value); }
        }
        public static DependencyProperty TabSleepTimerIconActiveProp = DependencyProperty.Register(nameof(TabSleepTimerIconActive), typeof(ImageSource), typeof(Theme));


        public ImageSource TabNetworkUsageIcon
        {
            get { return (ImageSource)GetValue(TabNetworkUsageIconProp); }
            set { SetValue(TabNetworkUsageIconProp, value); }
        }
        public static DependencyProperty TabNetworkUsageIconProp = DependencyProperty.Register(nameof(TabNetworkUsageIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabNetworkUsageIconActive
        {
            get { return (ImageSource)GetValue(TabNetworkUsageIconActiveProp); }
            set { SetValue(TabNetworkUsageIconActiveProp, value); }
        }
        public static DependencyProperty TabNetworkUsageIconActiveProp = DependencyProperty.Register(nameof(TabNetworkUsageIconActive), typeof(ImageSource), typeof(Theme));


        public ImageSource TabTakePhotoIcon
        {
            get { return (ImageSource)GetValue(TabTakePhotoIconProp); }
            set { SetValue(TabTakePhotoIconProp, value); }
        }
        public static DependencyProperty TabTakePhotoIconProp = DependencyProperty.Register(nameof(TabTakePhotoIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabTakePhotoIconActive
        {
            get { return (ImageSource)GetValue(TabTakePhotoIconActiveProp); }
            set { SetValue(TabTakePhotoIconActiveProp, value); }
        }
        public static DependencyProperty TabTakePhotoIconActiveProp = DependencyProperty.Register(nameof(TabTakePhotoIconActive), typeof(ImageSource), typeof(Theme));

        public ImageSource TabTakeVideoIcon
        {
            get { return (ImageSource)GetValue(TabTakeVideoIconProp); }
            set { SetValue(TabTakeVideoIconProp, value); }
        }
        public static DependencyProperty TabTakeVideoIconProp = DependencyProperty.Register(nameof(TabTakeVideoIcon), typeof(ImageSource), typeof(Theme));


        public ImageSource TabTakeVideoIconActive
        {
            get { return (ImageSource)GetValue(TabTakeVideoIconActiveProp); }
            set { SetValue(TabTakeVideoIconActiveProp, value); }
        }
        public static DependencyProperty TabTakeVideoIconActiveProp = DependencyProperty.Register(nameof(TabTakeVideoIconActive), typeof(ImageSource), typeof(Theme));

        public ImageSource TabUnitConverterIcon
        {
            get { return (ImageSource)GetValue(TabUnitConverterIconProp); }
            set { SetValue(TabUnitConverterIconProp, value); }
        }
        public static DependencyProperty TabUnitConverterIconProp = DependencyProperty.Register(nameof(TabUnitConverterIcon), typeof(ImageSource), typeof(Theme));

        public ImageSource TabUnitConverterIconActive
        {
            get { return (ImageSource)GetValue(TabUnitConverterIconActiveProp); }
            set { SetValue(TabUnitConverterIconActiveProp, value); }
        }
        public static DependencyProperty TabUnitConverterIconActiveProp = DependencyProperty.Register(nameof(TabUnitConverterIconActive), typeof(ImageSource), typeof(Theme));

        /// <summary>
        /// Bottom border brushes: normal near-white at 80% (#CCFEFEFE, alpha 0xCC = 204), highlight
        /// and hover the same opaque #2666C0, disabled gray at alpha 0x24 = 36 (about 14%), and
        /// error opaque #FF0024.
        /// </summary>
        public SolidColorBrush BottomNormalBorder
        {
            get { return (SolidColorBrush)GetValue(BottomNormalBorderProp); }
            set { SetValue(BottomNormalBorderProp, value); }
        }
        public static DependencyProperty BottomNormalBorderProp = DependencyProperty.Register(nameof(BottomNormalBorder), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#CCFEFEFE") as SolidColorBrush));

        public SolidColorBrush BottomHighlightBorder
        {
            get { return (SolidColorBrush)GetValue(BottomHighlightBorderProp); }
            set { SetValue(BottomHighlightBorderProp, value); }
        }
        /// <summary>
        /// #2666C0 differs by one in the green channel from the #2667C0 of the blue button. The two
        /// are separate literals, so neither follows changes to the other.
        /// </summary>
        public static DependencyProperty BottomHighlightBorderProp = DependencyProperty.Register(nameof(BottomHighlightBorder), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#2666C0") as SolidColorBrush));

        public SolidColorBrush BottomHoverBorder
        {
            get { return (SolidColorBrush)GetValue(BottomHoverBorderProp); }
            set { SetValue(BottomHoverBorderProp, value); }
        }
        public static DependencyProperty BottomHoverBorderProp = DependencyProperty.Register(nameof(BottomHoverBorder), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#2666C0") as SolidColorBrush));

        public SolidColorBrush BottomDisabledBorder
        {
            get { return (SolidColorBrush)GetValue(BottomDisabledBorderProp); }
            set { SetValue(BottomDisabledBorderProp, value); }
        }
        public static DependencyProperty BottomDisabledBorderProp = DependencyProperty.Register(nameof(BottomDisabledBorder), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#247C7C7C") as SolidColorBrush));

        public SolidColorBrush BottomErrorBorder
        {
            get { return (SolidColorBrush)GetValue(BottomErrorBorderProp); }
            set { SetValue(BottomErrorBorderProp, value); }
        }
        public static DependencyProperty BottomErrorBorderProp = DependencyProperty.Register(nameof(BottomErrorBorder), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#FF0024") as SolidColorBrush));

        /// <summary>
        /// Full border: normal and hover both default to #1A7C7C7C, 10% gray, so with the defaults
        /// hovering shows no border change.
        /// </summary>
        public SolidColorBrush NormalBorder
        {
            get { return (SolidColorBrush)GetValue(NormalBorderProp); }
            set { SetValue(NormalBorderProp, value); }
        }
        public static DependencyProperty NormalBorderProp = DependencyProperty.Register(nameof(NormalBorder), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#1A7C7C7C") as SolidColorBrush));

        public SolidColorBrush HoverBorder
        {
            get { return (SolidColorBrush)GetValue(HoverBorderProp); }
            set { SetValue(HoverBorderProp, value); }
        }
        public static DependencyProperty HoverBorderProp = DependencyProperty.Register(nameof(HoverBorder), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#1A7C7C7C") as SolidColorBrush));

        /// <summary>
        /// Backgrounds: normal near-white at 80% (#CCFEFEFE), hover gray at about 15% (#267C7C7C),
        /// and disabled gray at alpha 0x66 = 102, 40% (#667C7C7C).
        /// </summary>
        public SolidColorBrush NormalBackground
        {
            get { return (SolidColorBrush)GetValue(NormalBackgroundProp); }
            set { SetValue(NormalBackgroundProp, value); }
        }
        public static DependencyProperty NormalBackgroundProp = DependencyProperty.Register(nameof(NormalBackground), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#CCFEFEFE") as SolidColorBrush));

        public SolidColorBrush HoverBackground
        {
            get { return (SolidColorBrush)GetValue(HoverBackgroundProp); }
            set { SetValue(HoverBackgroundProp, value); }
        }
        public static DependencyProperty HoverBackgroundProp = DependencyProperty.Register(nameof(HoverBackground), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#267C7C7C") as SolidColorBrush));

        public SolidColorBrush DisabledBackground
        {
            get { return (SolidColorBrush)GetValue(DisabledBackgroundProp); }
            set { SetValue(DisabledBackgroundProp, value); }
        }
        public static DependencyProperty DisabledBackgroundProp = DependencyProperty.Register(nameof(DisabledBackground), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#667C7C7C") as SolidColorBrush));

        /// <summary>
        /// Hover and pressed backgrounds of the password reveal icon: two light grays, #EDEDED and
        /// #F0F0F0, both at alpha 0x33, about 20%.
        /// </summary>
        public SolidColorBrush PasswordRevealHoverIconBackground
        {
            get { return (SolidColorBrush)GetValue(PasswordRevealHoverIconBackgroundProp); }
            set { SetValue(PasswordRevealHoverIconBackgroundProp, value); }
        }
        public static DependencyProperty PasswordRevealHoverIconBackgroundProp = DependencyProperty.Register(nameof(PasswordRevealHoverIconBackground), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#33EDEDED") as SolidColorBrush));

        public SolidColorBrush PasswordRevealPressedIconBackground
        {
            get { return (SolidColorBrush)GetValue(PasswordRevealPressedIconBackgroundProp); }
            set { SetValue(PasswordRevealPressedIconBackgroundProp, value); }
        }
        public static DependencyProperty PasswordRevealPressedIconBackgroundProp = DependencyProperty.Register(nameof(PasswordRevealPressedIconBackground), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("#33F0F0F0") as SolidColorBrush));

        /// <summary>
        /// The converter also accepts named colors, so "Pink" yields an opaque SolidColorBrush. An
        /// unparsable string makes ConvertFrom throw during static initialization rather than
        /// return something the as-cast would turn into null.
        /// </summary>
        public SolidColorBrush WatermarkForeground
        {
            get { return (SolidColorBrush)GetValue(WatermarkForegroundProp); }
            set { SetValue(WatermarkForegroundProp, value); }
        }
        public static DependencyProperty WatermarkForegroundProp = DependencyProperty.Register(nameof(WatermarkForeground), typeof(SolidColorBrush), typeof(Theme),
                                                new PropertyMetadata(new BrushConverter().ConvertFrom("Pink") as SolidColorBrush));


        /// <summary>
        /// No metadata: null until a theme sets it.
        /// </summary>
        public Brush ClearButtonBackground
        {
            get { return (Brush)GetValue(ClearButtonBackgroundProp); }
            set { SetValue(ClearButtonBackgroundProp, value); }
        }
        public static DependencyProperty ClearButtonBackgroundProp = DependencyProperty.Register(nameof(ClearButtonBackground), typeof(Brush), typeof(Theme));


        /// <summary>
        /// The general foreground defaults to black, and so does HighlightForeground.
        /// HoverForeground defaults to 8% white (#14FFFFFF), so with the defaults hovered text is
        /// far fainter than normal text.
        /// </summary>
        public Brush Foreground
        {
            get { return GetValue(ForegroundProp) as Brush; }
            set { SetValue(ForegroundProp, value); }
        }
        public static DependencyProperty ForegroundProp = DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(Brushes.Black));

        public Brush HighlightForeground
        {
            get { return GetValue(HighlightForegroundProp) as Brush; }
            set { SetValue(HighlightForegroundProp, value); }
        }
        public static DependencyProperty HighlightForegroundProp = DependencyProperty.Register(nameof(HighlightForeground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(Brushes.Black));

        public Brush HoverForeground
        {
            get { return GetValue(HoverForegroundProp) as Brush; }
            set { SetValue(HoverForegroundProp, value); }
        }
        public static DependencyProperty HoverForegroundProp = DependencyProperty.Register(nameof(HoverForeground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#14FFFFFF") as SolidColorBrush));

        /// <summary>
        /// Tag button background, 5% white.
        /// </summary>
        public Brush TagButtonBackground
        {
            get { return GetValue(TagButtonBackgroundProp) as Brush; }
            set { SetValue(TagButtonBackgroundProp, value); }
        }
        public static DependencyProperty TagButtonBackgroundProp = DependencyProperty.Register(nameof(TagButtonBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0DFFFFFF") as SolidColorBrush));

        public Brush FooterTitleBrush
        {
            get { return GetValue(FooterTitleBrushProp) as Brush; }
            set { SetValue(FooterTitleBrushProp, value); }
        }
        /// <summary>
        /// #99000000 is black at alpha 0x99 = 153, 60%.
        /// </summary>
        public static DependencyProperty FooterTitleBrushProp = DependencyProperty.Register(nameof(FooterTitleBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#99000000") as SolidColorBrush));

        /// <summary>
        /// Window layers: body 50% white, border and panel separator 8% black (#14000000), panel 8%
        /// white.
        /// </summary>
        public Brush WindowBrush
        {
            get { return GetValue(WindowBrushProp) as Brush; }
            set { SetValue(WindowBrushProp, value); }
        }
        public static DependencyProperty WindowBrushProp = DependencyProperty.Register(nameof(WindowBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#80FFFFFF") as SolidColorBrush));

        public Brush WindowBorderBrush
        {
            get { return GetValue(WindowBorderBrushProp) as Brush; }
            set { SetValue(WindowBorderBrushProp, value); }
        }
        public static DependencyProperty WindowBorderBrushProp = DependencyProperty.Register(nameof(WindowBorderBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#14000000") as SolidColorBrush));

        public Brush WindowPanelSeparatorBrush
        {
            get { return GetValue(WindowPanelSeparatorBrushProp) as Brush; }
            set { SetValue(WindowPanelSeparatorBrushProp, value); }
        }
        public static DependencyProperty WindowPanelSeparatorBrushProp = DependencyProperty.Register(nameof(WindowPanelSeparatorBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#14000000") as SolidColorBrush));
        public Brush WindowPanelBrush
        {
            get { return GetValue(WindowPanelBrushProp) as Brush; }
            set { SetValue(WindowPanelBrushProp, value); }
        }
        public static DependencyProperty WindowPanelBrushProp = DependencyProperty.Register(nameof(WindowPanelBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#14FFFFFF") as SolidColorBrush));


        /// <summary>
        /// Top panel: the selected button is opaque #0078D7, the panel itself 90% white.
        /// </summary>
        public Brush TopPanelSelectedBtnBrush
        {
            get { return GetValue(TopPanelSelectedBtnBrushProp) as Brush; }
            set { SetValue(TopPanelSelectedBtnBrushProp, value); }
        }
        public static DependencyProperty TopPanelSelectedBtnBrushProp = DependencyProperty.Register(nameof(TopPanelSelectedBtnBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));

        public Brush TopPanelBrush
        {
            get { return GetValue(TopPanelBrushProp) as Brush; }
            set { SetValue(TopPanelBrushProp, value); }
        }
        public static DependencyProperty TopPanelBrushProp = DependencyProperty.Register(nameof(TopPanelBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#E6FFFFFF") as SolidColorBrush));


        /// <summary>
        /// Both panel-button defaults carry alpha 00 (#006E737E and #007E838E), so they are fully
        /// transparent. Their RGB digits have no visible effect until a theme supplies a brush with
        /// nonzero alpha.
        /// </summary>
        public Brush ButtonPanelHighlight
        {
            get { return GetValue(ButtonPanelHighlightProp) as Brush; }
            set { SetValue(ButtonPanelHighlightProp, value); }
        }
        public static DependencyProperty ButtonPanelHighlightProp = DependencyProperty.Register(nameof(ButtonPanelHighlight), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#006E737E") as SolidColorBrush));


        public Brush ButtonPanelSelected
        {
            get { return GetValue(ButtonPanelSelectedProp) as Brush; }
            set { SetValue(ButtonPanelSelectedProp, value); }
        }
        public static DependencyProperty ButtonPanelSelectedProp = DependencyProperty.Register(nameof(ButtonPanelSelected), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#007E838E") as SolidColorBrush));

        /// <summary>
        /// Agent border 90% white. AgentDividerBrush below has no metadata and stays null unless
        /// set.
        /// </summary>
        public Brush AgentBorderBrush
        {
            get { return GetValue(AgentBorderBrushProp) as Brush; }
            set { SetValue(AgentBorderBrushProp, value); }
        }
        public static DependencyProperty AgentBorderBrushProp = DependencyProperty.Register(nameof(AgentBorderBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#E6FFFFFF") as SolidColorBrush));



        public Brush AgentDividerBrush
        {
            get { return GetValue(AgentDividerBrushProp) as Brush; }
            set { SetValue(AgentDividerBrushProp, value); }
        }
        public static DependencyProperty AgentDividerBrushProp = DependencyProperty.Register(nameof(AgentDividerBrush), typeof(Brush), typeof(Theme));



        /// <summary>
        /// The generic Background and BorderBrush are transparent and BorderRadius is 0. A theme
        /// that omits them gives no visible fill, outline or rounding.
        /// </summary>
        public Brush Background
        {
            get { return GetValue(BackgroundProp) as Brush; }
            set { SetValue(BackgroundProp, value); }
        }
        public static DependencyProperty BackgroundProp = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(Theme),
                new PropertyMetadata(Brushes.Transparent));

        public Brush BorderBrush
        {
            get { return GetValue(BorderBrushProp) as Brush; }
            set { SetValue(BorderBrushProp, value); }
        }
        public static DependencyProperty BorderBrushProp = DependencyProperty.Register(nameof(BorderBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(Brushes.Transparent));

        public double BorderRadius
        {
            get { return (double)GetValue(BorderRadiusProp); }
            set { SetValue(BorderRadiusProp, value); }
        }
        /// <summary>
        /// 0d keeps the default a double for Register's type check.
        /// </summary>
        public static DependencyProperty BorderRadiusProp = DependencyProperty.Register(nameof(BorderRadius), typeof(double), typeof(Theme),
                new PropertyMetadata(0d));


        /// <summary>
        /// About group box background, 50% white. The two add-shortcut brushes that follow have no
        /// default.
        /// </summary>
        public Brush AboutGroupboxBackground
        {
            get { return GetValue(AboutGroupboxBackgroundProp) as Brush; }
            set { SetValue(AboutGroupboxBackgroundProp, value); }
        }
        public static DependencyProperty AboutGroupboxBackgroundProp = DependencyProperty.Register(nameof(AboutGroupboxBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#80FFFFFF") as SolidColorBrush));

        public Brush AddShortcutBackgroundBrush
        {
            get { return GetValue(AddShortcutBackgroundBrushProp) as Brush; }
            set { SetValue(AddShortcutBackgroundBrushProp, value); }
        }
        public static DependencyProperty AddShortcutBackgroundBrushProp = DependencyProperty.Register(nameof(AddShortcutBackgroundBrush), typeof(Brush), typeof(Theme));


        public Brush AddShortcutBorderBrush
        {
            get { return GetValue(AddShortcutBorderBrushProp) as Brush; }
            set { SetValue(AddShortcutBorderBrushProp, value); }
        }
        public static DependencyProperty AddShortcutBorderBrushProp = DependencyProperty.Register(nameof(AddShortcutBorderBrush), typeof(Brush), typeof(Theme));


        /// <summary>
        /// Tag highlight #0078D7 and underline #0077DE: two close but distinct opaque blues, held
        /// in separate brushes.
        /// </summary>
        public Brush HighlightTagBrush
        {
            get { return GetValue(HighlightTagBrushProp) as Brush; }
            set { SetValue(HighlightTagBrushProp, value); }
        }
        public static DependencyProperty HighlightTagBrushProp = DependencyProperty.Register(nameof(HighlightTagBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));

        public Brush UnderlineBrush
        {
            get { return GetValue(UnderlineBrushProp) as Brush; }
            set { SetValue(UnderlineBrushProp, value); }
        }
        public static DependencyProperty UnderlineBrushProp = DependencyProperty.Register(nameof(UnderlineBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0077DE") as SolidColorBrush));

        public Brush ImagedButtonHoverBackground
        {
            get { return GetValue(ImagedButtonHoverBackgroundProp) as Brush; }
            set { SetValue(ImagedButtonHoverBackgroundProp, value); }
        }
        /// <summary>
        /// #0D000000 is black at about 5%, a faint darkening on hover.
        /// </summary>
        public static DependencyProperty ImagedButtonHoverBackgroundProp = DependencyProperty.Register(nameof(ImagedButtonHoverBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0D000000") as SolidColorBrush));

        /// <summary>
        /// Drag-and-drop text: #4D333333 is dark gray at alpha 0x4D = 77, about 30%. The arrow
        /// default #777777 is opaque.
        /// </summary>
        public Brush DragDropForeground
        {
            get { return GetValue(DragDropForegroundProp) as Brush; }
            set { SetValue(DragDropForegroundProp, value); }
        }
        public static DependencyProperty DragDropForegroundProp = DependencyProperty.Register(nameof(DragDropForeground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#4D333333") as SolidColorBrush));

        /// <summary>
        /// The backing field is named DragDropArrowForegroundProp, but the registration uses
        /// nameof(DragDropForegroundArrow). Properties matches wrappers by the registered name, so
        /// this pair is found and copied whatever the field is called.
        /// </summary>
        public Brush DragDropForegroundArrow
        {
            get { return GetValue(DragDropArrowForegroundProp) as Brush; }
            set { SetValue(DragDropArrowForegroundProp, value); }
        }
        public static DependencyProperty DragDropArrowForegroundProp = DependencyProperty.Register(nameof(DragDropForegroundArrow), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#777777") as SolidColorBrush));

        /// <summary>
        /// Tooltip fill #F1F1F1 and border #D4D4D4, both opaque.
        /// </summary>
        public Brush TooltipBackground
        {
            get { return GetValue(TooltipBackgroundProp) as Brush; }
            set { SetValue(TooltipBackgroundProp, value); }
        }
        public static DependencyProperty TooltipBackgroundProp = DependencyProperty.Register(nameof(TooltipBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#F1F1F1") as SolidColorBrush));

        public Brush TooltipBorder
        {
            get { return GetValue(TooltipBorderProp) as Brush; }
            set { SetValue(TooltipBorderProp, value); }
        }
        public static DependencyProperty TooltipBorderProp = DependencyProperty.Register(nameof(TooltipBorder), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#D4D4D4") as SolidColorBrush));

        /// <summary>
        /// Opaque #ffd41e by default.
        /// </summary>
        public Brush PasswordProtectedBanner
        {
            get { return GetValue(PasswordProtectedBannerProp) as Brush; }
            set { SetValue(PasswordProtectedBannerProp, value); }
        }
        public static DependencyProperty PasswordProtectedBannerProp = DependencyProperty.Register(nameof(PasswordProtectedBanner), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#ffd41e") as SolidColorBrush));

        /// <summary>
        /// Progress bar: the filled part is #2667C0 and the remaining part #DCDCDC, both opaque.
        /// </summary>
        public Brush ProgressBarBackground
        {
            get { return GetValue(ProgressBarBackgroundProp) as Brush; }
            set { SetValue(ProgressBarBackgroundProp, value); }
        }
        public static DependencyProperty ProgressBarBackgroundProp = DependencyProperty.Register(nameof(ProgressBarBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#2667C0") as SolidColorBrush));

        public Brush ProgressBarRemainingBackground
        {
            get { return GetValue(ProgressBarRemainingBackgroundProp) as Brush; }
            set { SetValue(ProgressBarRemainingBackgroundProp, value); }
        }
        public static DependencyProperty ProgressBarRemainingBackgroundProp = DependencyProperty.Register(nameof(ProgressBarRemainingBackground), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#DCDCDC") as SolidColorBrush));

        public Brush WindowOverlayBrush
        {
            get { return GetValue(WindowOverlayBrushProp) as Brush; }
            set { SetValue(WindowOverlayBrushProp, value); }
        }
        /// <summary>
        /// #80171717 is near-black #171717 at alpha 0x80, about 50%.
        /// </summary>
        public static DependencyProperty WindowOverlayBrushProp = DependencyProperty.Register(nameof(WindowOverlayBrush), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#80171717") as SolidColorBrush));

        /// <summary>
        /// List item background, hover and selected brushes have no default and stay null until a
        /// theme sets them.
        /// </summary>
        public Brush ListViewItemBackground
        {
            get { return GetValue(ListViewItemBackgroundProp) as Brush; }
            set { SetValue(ListViewItemBackgroundProp, value); }
        }
        public static DependencyProperty ListViewItemBackgroundProp = DependencyProperty.Register(nameof(ListViewItemBackground), typeof(Brush), typeof(Theme));


        public Brush ListViewItemHoverBackground
        {
            get { return GetValue(ListViewItemHoverBackgroundProp) as Brush; }
            set { SetValue(ListViewItemHoverBackgroundProp, value); }
        }
        public static DependencyProperty ListViewItemHoverBackgroundProp = DependencyProperty.Register(nameof(ListViewItemHoverBackground), typeof(Brush), typeof(Theme));



        public Brush ListViewItemSelectedBackground
        {
            get { return GetValue(ListViewItemSelectedBackgroundProp) as Brush; }
            set { SetValue(ListViewItemSelectedBackgroundProp, value); }
        }
        public static DependencyProperty ListViewItemSelectedBackgroundProp = DependencyProperty.Register(nameof(ListViewItemSelectedBackground), typeof(Brush), typeof(Theme));


        /// <summary>
        /// The selected-item marker defaults to #0078D7. SelectedItemSign below has no default.
        /// </summary>
        public Brush SelectedItemMarker
        {
            get { return (Brush)GetValue(SelectedItemMarkerProp); }
            set { SetValue(SelectedItemMarkerProp, value); }
        }
        public static DependencyProperty SelectedItemMarkerProp = DependencyProperty.Register(nameof(SelectedItemMarker), typeof(Brush), typeof(Theme),
                new PropertyMetadata(new BrushConverter().ConvertFrom("#0078D7") as SolidColorBrush));


        public Brush SelectedItemSign
        {
            get { return (Brush)GetValue(SelectedItemSignProp); }
            set { SetValue(SelectedItemSignProp, value); }
        }
        public static DependencyProperty SelectedItemSignProp = DependencyProperty.Register(nameof(SelectedItemSign), typeof(Brush), typeof(Theme));


        #endregion

        /// <summary>
        /// Lazily creates the one shared instance. _current is assigned before the definitions are
        /// loaded and applied. applyAppropriateTheme reads Current, and at that point this getter
        /// sees a non-null field and returns it instead of re-entering this block. The event
        /// subscription happens only on this first pass, so the handler is attached once and never
        /// removed.
        /// </summary>
        public static Theme Current
        {
            get
            {
                if (_current == null)
                {
                    // Target-typed new: a fresh Theme with every property at its registered
                    // default, Kind None included.
                    _current = new();
                    // The source themes must be loaded before the first apply. Otherwise
                    // _lightTheme and _darkTheme are still null and copyFrom returns without
                    // copying anything.
                    loadThemesDefinitions();

                    // applyAppropriateTheme takes no arguments, so the event's delegate type takes
                    // none either and the method attaches directly. Each notification re-runs the
                    // same mode check.
                    DetectSystemTheme.SystemColorThemeChanged += applyAppropriateTheme;
                    // First apply. Kind is None here, so whichever branch runs finds no match and
                    // copies. Trace: system light, so IsLightTheme is true; Current.IsLight is
                    // false (None); copyFrom(_lightTheme) runs and also copies Kind = Light.
                    applyAppropriateTheme();
                }
                return _current;
            }
        }

        /// <summary>
        /// Name and Kind have no setters. The only writes are the SetValue calls in
        /// loadThemesDefinitions and copyFrom. TypeDescriptor still lists get-only properties, so
        /// both appear in Properties and are copied with the rest.
        /// </summary>
        public string Name => GetValue(NameProp) as string;
        public Kinds Kind => (Kinds)GetValue(KindProp);
        /// <summary>
        /// Both are false for Kinds.None, which is what forces the first copy.
        /// </summary>
        public bool IsLight => Kind == Kinds.Light;
        public bool IsDark => Kind == Kinds.Dark;

        /// <summary>
        /// Public, static and parameterless, so it serves both as the change handler and as a
        /// direct call. It copies only when Current's Kind differs from the system mode. Example:
        /// system dark and Current Dark means IsDark is true and nothing happens; the system then
        /// switches to light, IsLight is false, and _lightTheme is copied, leaving Kind Light. If
        /// it is called before Current exists, the first Current read initializes and applies, and
        /// the outer check then finds a match.
        /// </summary>
        public static void applyAppropriateTheme()
        {
            // Any result other than light takes the dark branch; there is no path that leaves
            // Current at Kinds.None on purpose.
            if (DetectSystemTheme.IsLightTheme)
            {
                if (!Current.IsLight)
                    Current.copyFrom(_lightTheme);
            }
            else
            {
                if (!Current.IsDark)
                    Current.copyFrom(_darkTheme);
            }
        }

        /// <summary>
        /// Cache for Properties, built on first use and kept for the process lifetime.
        /// </summary>
        private static DependencyProperty[] _props = null;
        /// <summary>
        /// Source themes found in the resource dictionary. After loading, this class only reads
        /// them, in copyFrom.
        /// </summary>
        private static Theme _lightTheme = null;
        private static Theme _darkTheme = null;

        /// <summary>
        /// Backing field for Current; null until the first Current read.
        /// </summary>
        private static Theme _current = null;

        /// <summary>
        /// Loads the component resource and visits every Theme stored directly in it or in any
        /// merged dictionary, at any depth. Each one gets its key as Name. Only those keyed
        /// DarkTheme and LightTheme are kept, each stamped with the matching Kind.
        /// </summary>
        private static void loadThemesDefinitions()
        {
            // Pack URI to Themes/Themes.xaml compiled into the ToolboxCommon assembly as a
            // component resource.
            var source = new Uri("pack://application:,,,/ToolboxCommon;component/Themes/Themes.xaml", UriKind.RelativeOrAbsolute);
            // Setting Source loads and parses the XAML at once, so a missing or malformed resource
            // throws here and out of the first Current read.
            var dict = new ResourceDictionary { Source = source };
            var dicts = new List<ResourceDictionary> { dict };
            // Breadth-first flattening. Count is re-read on every pass, so dictionaries appended
            // during the loop are visited too. Example: the root merges A and B, and A merges C;
            // the list grows from [root] to [root, A, B] to [root, A, B, C]. A foreach here would
            // throw, because the list changes while it is being enumerated.
            for (int i = 0; i < dicts.Count; i++)
                dicts.AddRange(dicts[i].MergedDictionaries);
            // Dictionaries are visited in that flattened order. If two of them hold a DarkTheme or
            // LightTheme key, the one visited last (deeper or merged later) ends up in the field.
            foreach (var d in dicts)
            {
                // Keys are plain objects. Reading d[k] creates the resource if it was deferred.
                // Entries that are not Theme instances are skipped.
                foreach (var k in d.Keys)
                {
                    if (d[k] is not Theme th) continue;
                    // Every Theme found gets its key as Name, including ones that are not kept
                    // below. The key must be a string, or SetValue rejects it.
                    th.SetValue(NameProp, k);

                    // Matching is exact and case-sensitive on the key string.
                    switch (th.Name)
                    {
                        case "DarkTheme":
                            _darkTheme = th;
                            // The Kind stamp is what copyFrom carries into Current. Without it
                            // Current would stay None after a copy, and every
                            // applyAppropriateTheme call would copy again.
                            _darkTheme.SetValue(KindProp, Kinds.Dark);
                            break;
                        case "LightTheme":
                            _lightTheme = th;
                            _lightTheme.SetValue(KindProp, Kinds.Light);
                            break;
                        // continue inside the switch moves on to the next key. With nothing after
                        // the switch, it acts the same as break.
                        default:
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Builds, once, the list of dependency properties that have a same-named public instance
        /// property on Theme. TypeDescriptor enumerates the public properties, and
        /// DependencyPropertyDescriptor.FromProperty returns a descriptor only when a dependency
        /// property of that name is registered for the type. IsLight, IsDark and DependencyObject's
        /// own members yield null and are dropped; the static Current is not listed at all. A new
        /// dependency property is copied only if it gets a wrapper under its registered name.
        /// </summary>
        private static DependencyProperty[] Properties
        {
            get
            {
                if (_props == null)
                {
                    var props = new List<DependencyProperty>();
                    foreach (var p in TypeDescriptor.GetProperties(typeof(Theme)))
                    {
                        // The cast is needed because the non-generic collection yields object.
                        var dp = DependencyPropertyDescriptor.FromProperty((System.ComponentModel.PropertyDescriptor)p);
                        if (dp != null)
                            props.Add(dp.DependencyProperty);
                    }
                    // The array follows TypeDescriptor's order, which is the order copyFrom writes
                    // in.
                    _props = props.ToArray();
                }
                return _props;
            }
        }

        /// <summary>
        /// Overwrites each listed property on this object with other's effective value: its local
        /// value if the theme set one, otherwise the registered default. Nothing from a previously
        /// applied theme survives. Example: the dark theme sets Foreground to white and the light
        /// theme omits it, so switching to light copies the default Brushes.Black. Name and Kind
        /// are copied along with the rest, and each SetValue raises the usual change notification.
        /// </summary>
        private void copyFrom(Theme other)
        {
            // A null source means that theme was not found in the dictionary. Current keeps its
            // values and Kind, so the next applyAppropriateTheme call tries again.
            if (other == null) return;
            foreach (var p in Properties)
            {
                // Each property has its own try, so one failing copy is logged and the remaining
                // properties are still applied.
                try
                {
                    // GetValue returns the evaluated value; a binding or expression set on the
                    // source is resolved here, and only its result is stored locally on Current.
                    var v = other.GetValue(p);
                    SetValue(p, v);
                }
                catch (Exception exc)
                {
                    // The exception text goes to the log and nothing is rethrown, so a partial
                    // copy ends normally.
                    Logging.LOGEXT($"Failed to copy theme's property: {exc}");
                }
            }
        }
    }
}
