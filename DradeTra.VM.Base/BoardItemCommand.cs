namespace DradeTra.VM.Base
{
    /// <summary>
    /// The setup screens a board item's paragraphs ask the host to open.
    /// </summary>
    public enum BoardItemCommand
    {
        MouseSetup,
        JoystickSetup,
        FingersSetup,
        InputAxisSetup,
        AccelerationSetup,
        BarometerSetup,
    }
}
