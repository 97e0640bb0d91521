/*
 * Toggle button that, once its template is applied, keeps a reference to the template's named
 * border so other code can reach it.
 */
using System.Windows.Controls;

namespace Agent {
    public class ExpanderHeader : System.Windows.Controls.Primitives.ToggleButton {
        private Border _border;

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            _border = this.Template.FindName("ExpanderButtonBorder", this) as Border;
        }

        /// <summary>
        /// Null until the template has been applied.
        /// </summary>
        public Border Border { get { return _border; } }
    }
}
