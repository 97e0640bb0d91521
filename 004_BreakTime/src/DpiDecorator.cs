/*
 * Scales its child by the inverse of the screen's device transform once loaded, so the system DPI
 * scaling does not enlarge the content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;

namespace BreakTime {
    public class DpiDecorator : Decorator {
        public DpiDecorator() {
            Loaded += (s, e) => TransformLayout();
        }

        public void TransformLayout() {
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            // At 144 DPI, M11 is 1.5, which gives a scale of about 0.667.
            var dpiTransform = new ScaleTransform(1.0 / m.M11, 1.0 / m.M22);
            if (dpiTransform.CanFreeze) dpiTransform.Freeze();
            LayoutTransform = dpiTransform;
        }
    }
}
