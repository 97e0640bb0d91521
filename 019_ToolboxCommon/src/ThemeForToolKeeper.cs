namespace ToolboxCommon {
    /// <summary>
    /// Keeps singleton instance of the extended theme class. All dependency properties of the extended class are
    /// copied from the registered light or dark theme when the system theme changes.
    /// </summary>
    public class ThemeForToolKeeper<TExt> where TExt: ThemeForTool, new() {
        /// <summary>
        /// Current is a single instance that is updated in place, so bindings to it follow theme
        /// changes without being rebound.
        /// </summary>
        static ThemeForToolKeeper() {
            Current = new TExt();
            Instance = new ThemeForToolKeeper<TExt>();
            DetectSystemTheme.SystemColorThemeChanged += applyAppropriateTheme;
        }
        
        public static TExt Current {
            get;
        }
        public static ThemeForToolKeeper<TExt> Instance {
            get;
        }
        
        /// <summary>
        /// Any kind other than Light or Dark is ignored.
        /// </summary>
        public void register(Theme.Kinds kind, TExt th) {
            switch (kind) {
                case Theme.Kinds.Light:
                    _light = th;
                    break;
                case Theme.Kinds.Dark:
                    _dark = th;
                    break;
            }
        }

        /// <summary>
        /// If no theme is registered for the current mode, Current keeps its previous values.
        /// </summary>
        public static void applyAppropriateTheme() {
            if (DetectSystemTheme.IsLightTheme) {
                if (Instance._light != null) {
                    Current.apply(Instance._light);
                }
            } else if (Instance._dark != null) {
                Current.apply(Instance._dark);
            }
        }
        
        protected TExt _light, _dark;
    }
}
