namespace DradeTra.VM.Base
{
    /// <summary>
    /// Title colours of the toast kinds.
    /// </summary>
    public static class ToastTypeExtensions
    {
        public static Rgba GetColor(this ToastType type)
        {
            switch (type)
            {
                case ToastType.Warning:
                    return new Rgba(249, 166, 2, 255);
                case ToastType.Error:
                    return RgbaExtensions.DestructiveColor;
                default:
                    return RgbaExtensions.BrandColor;
            }
        }
    }
}
