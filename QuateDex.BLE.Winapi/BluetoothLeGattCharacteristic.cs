/*
 * Interop structs, enums and a callback delegate for Bluetooth LE GATT characteristics,
 * descriptors, descriptor values, value-change events and their registration, plus option flags
 * for GATT calls. Sequential layouts depend on field order, and every bool is marshaled as one
 * byte so later fields land at the offsets the native byte-sized booleans produce. A descriptor
 * value carries a union payload chosen by its descriptor type, followed by a byte count and the
 * first data byte.
 */
namespace QuateDex.BLE.Winapi
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    internal struct BLUETOOTH_GATT_VALUE_CHANGED_EVENT
    {
        public ushort ChangedAttributeHandle;
        /// <summary>
        /// Pointer-sized, so it is 4 bytes in a 32-bit process and 8 in a 64-bit one, which also
        /// shifts the following field.
        /// </summary>
        public UIntPtr CharacteristicValueDataSize;

        /// <summary>
        /// Unmanaged pointer to the value bytes; read it through Marshal rather than treating it as
        /// managed memory.
        /// </summary>
        public IntPtr CharacteristicValue;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION
    {
        public ushort NumCharacteristics;

        /// <summary>
        /// A single characteristic is embedded inline, so this layout as written describes a
        /// registration of one characteristic.
        /// </summary>
        public BTH_LE_GATT_CHARACTERISTIC Characteristics;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BTH_LE_GATT_CHARACTERISTIC
    {
        public ushort ServiceHandle;
        public BTH_LE_UUID CharacteristicUuid;
        public ushort AttributeHandle;
        public ushort CharacteristicValueHandle;

        /// <summary>
        /// U1 marshaling keeps each flag at one byte; the default 4-byte bool marshaling would move
        /// every following flag and change the struct size.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool IsBroadcastable;

        [MarshalAs(UnmanagedType.U1)]
        public bool IsReadable;

        [MarshalAs(UnmanagedType.U1)]
        public bool IsWritable;

        [MarshalAs(UnmanagedType.U1)]
        public bool IsWritableWithoutResponse;

        [MarshalAs(UnmanagedType.U1)]
        public bool IsSignedWritable;

        [MarshalAs(UnmanagedType.U1)]
        public bool IsNotifiable;

        [MarshalAs(UnmanagedType.U1)]
        public bool IsIndicatable;

        [MarshalAs(UnmanagedType.U1)]
        public bool HasExtendedProperties;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BTH_LE_GATT_DESCRIPTOR
    {
        public ushort ServiceHandle;
        public ushort CharacteristicHandle;
        /// <summary>
        /// An enum without an explicit base type marshals as a 4-byte int.
        /// </summary>
        public BTH_LE_GATT_DESCRIPTOR_TYPE DescriptorType;
        public BTH_LE_UUID DescriptorUuid;
        public ushort AttributeHandle;
    }

    internal enum BTH_LE_GATT_DESCRIPTOR_TYPE
    {
        CharacteristicExtendedProperties = 0,
        CharacteristicUserDescription = 1,
        ClientCharacteristicConfiguration = 2,
        ServerCharacteristicConfiguration = 3,
        CharacteristicFormat = 4,
        CharacteristicAggregateFormat = 5,
        CustomDescriptor = 6,
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BTH_LE_GATT_DESCRIPTOR_VALUE
    {
        public BTH_LE_GATT_DESCRIPTOR_TYPE DescriptorType;
        public BTH_LE_UUID DescriptorUuid;

        /// <summary>
        /// Which union member is meaningful depends on DescriptorType, e.g. ClientConfiguration
        /// when it is ClientCharacteristicConfiguration.
        /// </summary>
        public CharacteristicPayload Payload;

        public uint DataSize;
        /// <summary>
        /// Only the first byte is declared; with a DataSize of 5, the remaining 4 bytes lie past
        /// the end of this struct in the unmanaged buffer and must be read by pointer offset.
        /// </summary>
        public byte Data;

        [StructLayout(LayoutKind.Sequential)]
        public struct CharacteristicExtendedProperties
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool IsReliableWriteEnabled;

            [MarshalAs(UnmanagedType.U1)]
            public bool IsAuxiliariesWritable;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CharacteristicFormat
        {
            public byte Format;
            public byte Exponent;
            public BTH_LE_UUID Unit;
            public byte NameSpace;
            public BTH_LE_UUID Description;
        }

        /// <summary>
        /// Every member sits at offset 0, so the members overlap and the union's size is that of
        /// its largest member, the format struct.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct CharacteristicPayload
        {
            [FieldOffset(0)]
            public CharacteristicExtendedProperties ExtendedProperties;

            [FieldOffset(0)]
            public ClientCharacteristicConfiguration ClientConfiguration;

            [FieldOffset(0)]
            public ServerCharacteristicConfiguration ServerConfiguration;

            [FieldOffset(0)]
            public CharacteristicFormat Format;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ClientCharacteristicConfiguration
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool IsSubscribeToNotification;

            [MarshalAs(UnmanagedType.U1)]
            public bool IsSubscribeToIndication;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ServerCharacteristicConfiguration
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool IsBroadcast;
        }
    }

    /// <summary>
    /// Bits combine with |; None passes no options.
    /// </summary>
    [Flags]
    internal enum BluetoothGattFlag : uint
    {
        None = 0u,
        ConnectionEncrypted = 0x1,
        ConnectionAuthenticated = 0x2,
        ForceReadFromDevice = 0x4,
        ForceReadFromCache = 0x8,
        SignedWrite = 0x10,
        WriteWithoutResponse = 0x20,
        ReturnAll = 0x40,
    }

    /// <summary>
    /// A delegate handed to native code as a function pointer must stay referenced from managed
    /// code for as long as native code may call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void PFNBLUETOOTH_GATT_EVENT_CALLBACK(BTH_LE_GATT_EVENT_TYPE type, IntPtr value, IntPtr context);

    internal enum BTH_LE_GATT_EVENT_TYPE
    {
        CharacteristicValueChangedEvent = 0
    }
}
