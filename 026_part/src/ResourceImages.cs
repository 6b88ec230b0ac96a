using System.Drawing;

/// <summary>
/// Stands for the form's embedded images, which are not part of the sources: each is a blank
/// placeholder of the ribbon's large-image size.
/// </summary>
internal static class ResourceImages
{
    internal static Image GetOpenFileImage()
    {
        return new Bitmap(32, 32);
    }

    internal static Image GetBuildImage()
    {
        return new Bitmap(32, 32);
    }

    internal static Image GetLogoIcon()
    {
        return new Bitmap(32, 32);
    }
}
