namespace ResizeImages
{
}
