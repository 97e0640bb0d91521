/*
 * Theme object for the agent tool that exposes icons and brushes as dependency properties.
 * register loads the theme dictionaries from the pack URI, registers the Light and Dark entries
 * with the shared ThemeForToolKeeper, and then asks the keeper to apply the suitable one. Current
 * returns whatever instance the keeper holds as active.
 */
using System.Windows;
using System.Windows.Media;

using ToolboxCommon;

namespace Agent
{
    public class AgentTheme : ThemeForTool
    {
        internal static void register()
        {
            // Both dictionary keys below must exist in the loaded Themes.xaml.
            var dic = loadThemesDictionaries<AgentTheme>("pack://application:,,,/ObvitorToolbox;component/Themes/Themes.xaml");

            ThemeForToolKeeper<AgentTheme> themeKeeper = ThemeForToolKeeper<AgentTheme>.Instance;
            themeKeeper.register(Theme.Kinds.Light, dic["AgentTheme.Light"]);
            themeKeeper.register(Theme.Kinds.Dark, dic["AgentTheme.Dark"]);
            // The theme is applied only after both kinds are registered, so either one can be
            // chosen.
            ThemeForToolKeeper<AgentTheme>.applyAppropriateTheme();
        }
        public static AgentTheme Current => ThemeForToolKeeper<AgentTheme>.Current;

        /// <summary>
        /// Each CLR property wraps a dependency property registered on AgentTheme under the same
        /// name. The getters use as, so a stored value of another type reads as null.
        /// </summary>
        public static readonly DependencyProperty AppleSignIconProp = DependencyProperty.Register("AppleSignIcon", typeof(ImageSource), typeof(AgentTheme));
        public ImageSource    AppleSignIcon
        {
            get { return GetValue(AppleSignIconProp) as ImageSource; }
            set { SetValue(AppleSignIconProp, value); }
        }
        public static DependencyProperty IconProfileProp = DependencyProperty.Register("IconProfile", typeof(ImageSource), typeof(AgentTheme));
        public ImageSource    IconProfile
        {
            get { return GetValue(IconProfileProp) as ImageSource; }
            set { SetValue(IconProfileProp, value); }
        }
        public static DependencyProperty IconProfileSelectedProp = DependencyProperty.Register("IconProfileSelected", typeof(ImageSource), typeof(AgentTheme));
        public ImageSource    IconProfileSelected
        {
            get { return GetValue(IconProfileSelectedProp) as ImageSource; }
            set { SetValue(IconProfileSelectedProp, value); }
        }
        /// <summary>
        /// The brush properties below follow the same pattern as the image properties above.
        /// </summary>
        public static DependencyProperty SubPanelsBorderProp = DependencyProperty.Register("SubPanelsBorder", typeof(Brush), typeof(AgentTheme));
        public Brush    SubPanelsBorder
        {
            get { return GetValue(SubPanelsBorderProp) as Brush; }
            set { SetValue(SubPanelsBorderProp, value); }
        }
        public static DependencyProperty SubPanelsBackProp = DependencyProperty.Register("SubPanelsBack", typeof(Brush), typeof(AgentTheme));
        public Brush    SubPanelsBack
        {
            get { return GetValue(SubPanelsBackProp) as Brush; }
            set { SetValue(SubPanelsBackProp, value); }
        }
        public static DependencyProperty AgentBackgroundProp = DependencyProperty.Register("AgentBackground", typeof(Brush), typeof(AgentTheme));
        public Brush    AgentBackground
        {
            get { return GetValue(AgentBackgroundProp) as Brush; }
            set { SetValue(AgentBackgroundProp, value); }
        }
        public static DependencyProperty AgentPanelBackgroundProp = DependencyProperty.Register("AgentPanelBackground", typeof(Brush), typeof(AgentTheme));
        public Brush    AgentPanelBackground
        {
            get { return GetValue(AgentPanelBackgroundProp) as Brush; }
            set { SetValue(AgentPanelBackgroundProp, value); }
        }
    }
}
