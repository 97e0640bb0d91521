/*
 * Parameterless completion delegates that the worker classes call as their thread procedures end.
 */
namespace ResizeImages
{
    public delegate void LoadImageCompletedCallback();
    public delegate void LoadSizeCompletedCallback();
    public delegate void RecalculationCompletedCallback();
    public delegate void ResizeCompletedCallback();
}
