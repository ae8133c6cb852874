using DradeTra.VM.Base;

namespace DradeTra.Tests.VM
{
    /// <summary>
    /// The host's image fetcher: an image is its name, with the tint when one is given.
    /// </summary>
    public sealed class Images : IImageFetcher<string>
    {
        public static readonly Images Instance = new Images();

        public string GetImage(ImageName name) => name.ToString();

        public string GetImage(ImageName name, Rgba color) => $"{name}:{color.R},{color.G},{color.B},{color.A}";
    }
}
