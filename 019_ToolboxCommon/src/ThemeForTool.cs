using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ToolboxCommon {
    /// <summary>
    /// Basic theme class for a tool.
    /// It's expected, that each tool creates its own class, derived from this one with extended list of theme properties.
    /// Properties in such an class are automatically detected and synchronized in
    /// <see cref="ThemeForToolKeeper{TExt}.Current">extended class singleton</see>
    /// </summary>
    public class ThemeForTool : DependencyObject {
        /// <summary>
        /// Walks the dictionary at path and every nested merged dictionary, and collects each
        /// resource of type T by its key. If two dictionaries use the same key, the one visited
        /// later wins.
        /// </summary>
        public static Dictionary<string, T> loadThemesDictionaries<T>(string path) where T: ThemeForTool {
            var result = new Dictionary<string, T>();
            var uri = new Uri(path, UriKind.RelativeOrAbsolute);
            var rootDictionary = new ResourceDictionary {Source = uri};
            var dictionaryList = new List<ResourceDictionary> {
                rootDictionary
            };
            // Count is read again on every pass, so the list grows as it is walked. This makes it
            // a breadth-first walk over merged dictionaries at any depth.
            for (int i = 0; i < dictionaryList.Count; ++i) {
                dictionaryList.AddRange(dictionaryList[i].MergedDictionaries);
            }
            foreach (var item in dictionaryList) {
                foreach (var key in item.Keys.OfType<string>()) {
                    if (item[key] is T value) {
                        result[key] = value;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Copies all *known* dependency properties from one object to another
        /// </summary>
        /// <param name="other"></param>
        internal void apply(ThemeForTool other) {
            // Only dependency properties of this object's runtime type are copied. If other is a
            // type that lacks one of them, GetValue throws, and that property is logged and
            // skipped so the rest still copy.
            var properties = getProperties();
            foreach (var pdc in properties) {
                try {
                    var v = other.GetValue(pdc);
                    SetValue(pdc, v);
                }
                catch (Exception e) {
                    Logging.LOGEXT($"Failed to copy {GetType().Name}.{pdc.Name} property: {e}");
                }
            }
        }

        /// <summary>
        /// Plain CLR properties are skipped, because FromProperty returns null for properties that
        /// are not backed by a dependency property.
        /// </summary>
        protected List<DependencyProperty> getProperties() {
            var properties = new List<DependencyProperty>();
            foreach (var p in System.ComponentModel.TypeDescriptor.GetProperties(GetType()).Cast<System.ComponentModel.PropertyDescriptor>()) {
                var pdc = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(p);
                if (pdc != null) {
                    properties.Add(pdc.DependencyProperty);
                }
            }
            return properties;
        }
        
    }
}
