/*
 * Contract for any type that offers a parameterless InitializeComponent call.
 */
namespace ToolboxCommon {
    public interface IInitializable {
        void InitializeComponent();
    }
}
