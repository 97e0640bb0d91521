namespace MeasureColor
{
    /// <summary>
    /// The text forms of a colour (see ColorEngine.colorTransformer); the names are the keys of
    /// their texts in Strings.resx.
    /// </summary>
    public enum ColorFormat
    {
        HEX,
        RGB,
        HSL,
        CMYK
    }
}
