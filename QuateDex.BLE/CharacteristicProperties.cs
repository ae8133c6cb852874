using System;

namespace QuateDex.BLE
{
    /// <summary>
    /// Flag values combine, so one characteristic can report several capabilities, such as Read |
    /// Notify = 0x12. Each member must keep a distinct single bit.
    /// </summary>
    [Flags]
    public enum CharacteristicProperties
    {
        /// <summary>
        /// Characteristic supports broadcasting.
        /// </summary>
        Broadcast = 0x1,

        /// <summary>
        /// Characteristic is readable.
        /// </summary>
        Read = 0x2,

        /// <summary>
        /// Characteristic supports Write Without Response.
        /// </summary>
        WriteNoResponse = 0x4,

        /// <summary>
        /// Characteristic is writeable.
        /// </summary>
        Write = 0x8,

        /// <summary>
        /// Characteristic supports notification.
        /// </summary>
        Notify = 0x10,

        /// <summary>
        /// Characteristic supports indication.
        /// </summary>
        Indicate = 0x20,

        /// <summary>
        /// Characteristic supports Signed Write.
        /// </summary>
        AuthenticatedSignedWrites = 0x40,

        /// <summary>
        /// Characteristic has extended properties.
        /// </summary>
        ExtendedProperties = 0x80,

        // <summary>
        /// Characteristic supports notification with mandatory encryption.
        /// </summary>
        NotifyEncryptionRequired = 0x100,

        // <summary>
        /// Characteristic supports indication with mandatory encryption.
        /// </summary>
        IndicateEncryptionRequired = 0x200,
    }

}
