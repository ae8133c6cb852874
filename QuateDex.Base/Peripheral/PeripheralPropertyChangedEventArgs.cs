/*
 * Property-change event arguments that add a WasRead flag to the standard property name; the flag
 * is set once in the constructor and is read-only afterwards.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuateDex.Base.Peripheral
{
    /// <summary>
    ///     Provides notification when property is changed.
    /// </summary>
    public class PeripheralPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public PeripheralPropertyChangedEventArgs(string propertyName, bool wasRead) : base(propertyName)
        {
            WasRead = wasRead;
        }

        public bool WasRead { get; }
    }
}
