namespace DradeTra.VM.Base
{
    /// <summary>
    /// Raised when a board item's paragraph command runs.
    /// </summary>
    public delegate void BoardItemCommandExecutedEventHandler(object sender, BoardItemCommandEventArgs e);
}
