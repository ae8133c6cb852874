using System;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// Raised when the key trigger edited by a KeyTriggerModel changes.
    /// </summary>
    public delegate void KeyTriggerChangedEventHandler<T>(KeyTriggerModel<T> sender, EventArgs e);
}
