namespace DradeTra.VM.Base
{
    /// <summary>
    /// The named colours of the application's palette.
    /// </summary>
    public static class RgbaExtensions
    {
        public static Rgba BrandColor => new Rgba(0.733, 0.847, 0.25, 1d);

        public static Rgba DestructiveColor => new Rgba(255, 0, 0, 255);

        public static Rgba NeutralColor => new Rgba(100, 100, 100, 255);
    }
}
