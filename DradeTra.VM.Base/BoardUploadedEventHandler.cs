namespace DradeTra.VM.Base
{
    /// <summary>
    /// Raised when sending a board's setup has finished.
    /// </summary>
    public delegate void BoardUploadedEventHandler(object sender, BoardUploadedEventArgs e);
}
