/*
 * The two colour choices a themed button can take.
 */
namespace ToolboxCommon
{
    public enum Colour
    {
        Blue,
        Gray
    }
}
