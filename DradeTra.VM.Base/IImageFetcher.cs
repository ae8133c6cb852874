namespace DradeTra.VM.Base
{
    /// <summary>
    /// Supplied by the host: turns an image name into the host's image type, optionally tinted.
    /// </summary>
    public interface IImageFetcher<T>
    {
        T GetImage(ImageName name);

        T GetImage(ImageName name, Rgba color);
    }
}
