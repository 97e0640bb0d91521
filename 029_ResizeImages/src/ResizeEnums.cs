namespace ResizeImages
{
    /// <summary>
    /// How the sizes of loaded images are estimated: in their own format, in the chosen format, or
    /// again after a change of the options.
    /// </summary>
    public enum LoadType
    {
        LoadWithOriginal,
        LoadWithNewFormat,
        Recalculation
    }

    /// <summary>
    /// Resize to a width and height, or to a file size.
    /// </summary>
    public enum ResizingMode
    {
        ImageSize,
        FileSize
    }

    /// <summary>
    /// The unit of the file-size box.
    /// </summary>
    public enum ResizeMeasure
    {
        KB,
        MB
    }
}
