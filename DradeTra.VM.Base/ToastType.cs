namespace DradeTra.VM.Base
{
    /// <summary>
    /// The kind of a toast, which sets the colour of its title.
    /// </summary>
    public enum ToastType
    {
        Info,
        Warning,
        Error,
    }
}
