/*
 * Contract through which a load context hands out its ResourceStrings object.
 */
namespace ToolboxCommon {
    public interface IToolLoadContext {
        ResourceStrings getResourceStrings();
    }
}
