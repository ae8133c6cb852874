namespace QuateDex.BLE
{
    /// <summary>
    /// The responsiblity of an <see cref="IAdapterScanner"/> object is to find an <see cref="IAdapter"/> if supported.
    /// </summary>
    public interface IAdapterScanner
    {
        /// <summary>
        /// Returns true, if there is an adapter supported.
        /// </summary>
        bool IsSupported { get; }

        /// <summary>
        /// Searches and returns the default adapter on the system.
        /// </summary>
        /// <returns>the default <see cref="IAdapter" />; otherwise <c>null</c>.</returns>
        IAdapter FindAdapter();
    }
}
