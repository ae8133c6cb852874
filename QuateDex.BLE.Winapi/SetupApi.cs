/*
 * P/Invoke declarations and structs for the Windows SetupAPI device-information functions. A
 * caller gets a device information set handle from SetupDiGetClassDevs, enumerates its interfaces,
 * fetches interface detail together with device info data, then reads the instance ID, registry
 * properties or DEVPROPKEY properties. The set handle is released with
 * SetupDiDestroyDeviceInfoList once those calls are done. The file also defines the registry
 * property codes, class-enumeration flags, a pairing status enum and a delegate type for device
 * property change events.
 */
namespace QuateDex.BLE.Winapi
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [StructLayout(LayoutKind.Sequential)]
    internal struct DEVPROPKEY
    {
        public Guid Fmtid;
        public uint Pid;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct SP_DEVICE_INTERFACE_DATA
    {
        /// <summary>
        /// The caller sets this to the struct's marshaled size before passing it in; SetupAPI uses
        /// it to recognise the layout.
        /// </summary>
        public Int32 CbSize;
        public Guid InterfaceClassGuid;
        public Int32 Flags;
        /// <summary>
        /// Pointer-sized, so the marshaled struct size, and therefore the required CbSize, differs
        /// between 32- and 64-bit processes.
        /// </summary>
        public UIntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct SP_DEVINFO_DATA
    {
        /// <summary>
        /// Same rule as the interface data: set to the marshaled size before use, and that size
        /// depends on the pointer-sized Reserved field.
        /// </summary>
        public UInt32 CbSize;
        public Guid ClassGuid;
        public UInt32 DevInst;
        public UIntPtr Reserved;
    }

    /// <summary>
    /// Codes passed as the property argument of SetupDiGetDeviceRegistryProperty; the UNUSED
    /// entries keep the numbering consecutive from 0x0 to 0x24.
    /// </summary>
    internal static class RegistryPropertyKeys
    {
        public const uint DEVICEDESC = 0x0;
        public const uint HARDWAREID = 0x1;
        public const uint COMPATIBLEIDS = 0x2;
        public const uint UNUSED0 = 0x3;
        public const uint SERVICE = 0x4;
        public const uint UNUSED1 = 0x5;
        public const uint UNUSED2 = 0x6;
        public const uint CLASS = 0x7;
        public const uint CLASSGUID = 0x8;
        public const uint DRIVER = 0x9;
        public const uint CONFIGFLAGS = 0xA;
        public const uint MFG = 0xB;
        public const uint FRIENDLYNAME = 0xC;
        public const uint LOCATION_INFORMATION = 0xD;
        public const uint PHYSICAL_DEVICE_OBJECT_NAME = 0xE;
        public const uint CAPABILITIES = 0xF;
        public const uint UI_NUMBER = 0x10;
        public const uint UPPERFILTERS = 0x11;
        public const uint LOWERFILTERS = 0x12;
        public const uint BUSTYPEGUID = 0x13;
        public const uint LEGACYBUSTYPE = 0x14;
        public const uint BUSNUMBER = 0x15;
        public const uint ENUMERATOR_NAME = 0x16;
        public const uint SECURITY = 0x17;
        public const uint SECURITY_SDS = 0x18;
        public const uint DEVTYPE = 0x19;
        public const uint EXCLUSIVE = 0x1A;
        public const uint CHARACTERISTICS = 0x1B;
        public const uint ADDRESS = 0x1C;
        public const uint UI_NUMBER_DESC_FORMAT = 0x1D;
        public const uint DEVICE_POWER_DATA = 0x1E;
        public const uint REMOVAL_POLICY = 0x1F;
        public const uint REMOVAL_POLICY_HW_DEFAULT = 0x20;
        public const uint REMOVAL_POLICY_OVERRIDE = 0x21;
        public const uint INSTALL_STATE = 0x22;
        public const uint LOCATION_PATHS = 0x23;
        public const uint BASE_CONTAINERID = 0x24;
    }

    /// <summary>
    /// Combined with |; with DeviceInterface the class GUID is read as an interface class, and
    /// Present limits the set to devices currently present.
    /// </summary>
    [Flags]
    internal enum DiGetClassFlags : uint
    {
        Default = 0x00000001,
        Present = 0x00000002,
        AllClasses = 0x00000004,
        Profile = 0x00000008,
        DeviceInterface = 0x00000010
    }

    /// <summary>
    /// Distinct states rather than flags, so they cannot be combined.
    /// </summary>
    internal enum DevicePairingStatus
    {
        None = 0,
        Paired = 1,
        Connected = 2
    }

    internal delegate void DevicePropertyChangedEventHandler(DeviceInfo sender, DevicePropertyChangedEventArgs args);

    internal static class SetupApi
    {
        /// <summary>
        /// The returned handle must later be passed to SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetupDiGetClassDevs(
            ref Guid classGuid,
            [MarshalAs(UnmanagedType.LPTStr)] string enumerator,
            IntPtr hwndParent,
            DiGetClassFlags flags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// Usually called twice: first with a zero pointer and size 0 to learn requiredSize, then
        /// again with unmanaged memory of that size whose leading size field the caller has set.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(
            IntPtr hDevInfo,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            IntPtr deviceInterfaceDetailData,
            UInt32 deviceInterfaceDetailDataSize,
            ref UInt32 requiredSize,
            ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// deviceInstanceIdSize is the StringBuilder capacity in characters; if it is too small the
        /// call fails and requiredSize gives the needed length.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInstanceId(
            IntPtr deviceInfoSet,
            ref SP_DEVINFO_DATA deviceInfoData,
            StringBuilder deviceInstanceId,
            uint deviceInstanceIdSize,
            out UInt32 requiredSize);

        /// <summary>
        /// The size is in bytes; a first call with no buffer reports requiredSize, and string
        /// results come back as UTF-16 with NUL terminators that Win32.GetString trims.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(
            IntPtr deviceInfoSet,
            ref SP_DEVINFO_DATA deviceInfoData,
            uint property,
            out UInt64 propertyRegDataType,
            [In, Out] byte[] propertyBuffer,
            uint propertyBufferSize,
            out uint requiredSize);

        /// <summary>
        /// The flags argument is reserved and passed as zero.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceProperty(
            IntPtr deviceInfoSet,
            ref SP_DEVINFO_DATA deviceInfoData,
            ref DEVPROPKEY propertyKey,
            out UInt64 propertyType,
            [In, Out] byte[] propertyBuffer,
            uint propertyBufferSize,
            out uint requiredSize,
            uint flags);

        /// <summary>
        /// Call with a null array and count 0 to learn requiredPropertyKeyCount, then allocate that
        /// many keys and call again.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupDiGetDeviceInterfacePropertyKeys(
            IntPtr deviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            [In, Out] DEVPROPKEY[] propertyKeyArray,
            UInt32 propertyKeyCount,
            out UInt32 requiredPropertyKeyCount,
            UInt32 flags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupDiGetDevicePropertyKeys(
            IntPtr deviceInfoSet,
            ref SP_DEVINFO_DATA deviceInfoData,
            [In, Out] DEVPROPKEY[] propertyKeyArray,
            UInt32 propertyKeyCount,
            out UInt32 requiredPropertyKeyCount,
            UInt32 flags);

        /// <summary>
        /// memberIndex is zero-based; callers step it from 0 until the call returns false, and a
        /// zero deviceInfoData enumerates interfaces of every device in the set.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInterfaces(
            IntPtr deviceInfoSet,
            IntPtr deviceInfoData,
            ref Guid interfaceClassGuid,
            UInt32 memberIndex,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);
    }
}
