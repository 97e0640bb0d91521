/*
 * Output image format choices, with Original as the first value, zero.
 */
namespace ToolboxCommon
{
    public enum ResizeImageFormat
    {
        Original,
        PNG,
        TIFF,
        JPEG,
    }
}
