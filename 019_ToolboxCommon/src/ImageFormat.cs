/*
 * Four image encodings, numbered 0 (PNG) to 3 (GIF) by declaration order.
 */
namespace ToolboxCommon {
    public enum ImageFormat {
        PNG,
        JPEG,
        TIFF,
        GIF
    }
}
