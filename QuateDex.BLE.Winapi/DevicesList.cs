/*
 * Opens a SetupAPI device information set for one class GUID and flag set in the constructor,
 * keeps its handle for the object's lifetime and destroys it in the finalizer. GetInterfaces walks
 * the set by index until enumeration fails. For each interface it calls
 * SetupDiGetDeviceInterfaceDetail twice, first for the buffer size and then for the data, to read
 * the device path. Every DeviceInterface it returns holds a reference back to this list, so the
 * list and its handle cannot be finalized while those interfaces are reachable.
 */
using QuateDex.Base.Core;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace QuateDex.BLE.Winapi
{
    /// <summary>
    /// Device list
    /// </summary>
    internal sealed class DevicesList
    {
        /// <summary>
        /// Handle
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Class guid
        /// </summary>
        public Guid ClassGuid { get; private set; }

        /// <summary>
        /// Is valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                return Kernel32.IsHandleValid(Handle);
            }
        }

        /// <summary>
        /// Get interfaces
        /// </summary>
        /// <returns>Result</returns>
        public IReadOnlyList<DeviceInterface> GetInterfaces()
        {
            // An invalid handle from the constructor gives an empty list instead of an API error.
            if (!IsValid)
            {
                return new DeviceInterface[0];
            }

            var interfaceInfo = new SP_DEVICE_INTERFACE_DATA();
            // SetupAPI rejects the structure unless CbSize holds its marshalled size.
            interfaceInfo.CbSize = Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA));
            interfaceInfo.InterfaceClassGuid = ClassGuid;
            interfaceInfo.Flags = 0;
            interfaceInfo.Reserved = UIntPtr.Zero;
            var deviceInterfaces = new List<DeviceInterface>();

            // A local copy is needed because a property cannot be passed by ref.
            var aClassGuid = ClassGuid;
            // The loop stops at the first index for which enumeration returns false, normally just
            // past the last interface; interfaceInfo is overwritten on each pass.
            for (uint i = 0; 
                SetupApi.SetupDiEnumDeviceInterfaces(
                    Handle, 
                    IntPtr.Zero, 
                    ref aClassGuid, 
                    i, 
                    ref interfaceInfo); 
                i++)
            {
                var deviceInfo = new SP_DEVINFO_DATA();
                deviceInfo.CbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA));

                // If the detail calls fail, the interface is still added, with an empty path.
                var devicePath = "";
                uint requiredSize = 0;

                // First time we request the buffer size, second time we provide the buffer to get the result
                if (!SetupApi.SetupDiGetDeviceInterfaceDetail(
                    Handle,
                    ref interfaceInfo,
                    IntPtr.Zero,
                    requiredSize,
                    ref requiredSize,
                    ref deviceInfo))
                {
                    // With no buffer, the first call is expected to fail and set requiredSize; any
                    // error other than ERROR_NO_MORE_ITEMS is treated as that case.
                    var lastError = Marshal.GetLastWin32Error();
                    if (lastError != Win32Error.ERROR_NO_MORE_ITEMS)
                    {
                        // We need bigger buffer 
                        IntPtr buffer = Marshal.AllocHGlobal((int)requiredSize);
                        // Only the header Size is written, and it is set to the size of the fixed
                        // part as the API demands, not to requiredSize; the second call fills the
                        // rest of the buffer.
                        Marshal.StructureToPtr(new SP_DEVICE_INTERFACE_DETAIL_DATA() { Size = SP_DEVICE_INTERFACE_DETAIL_DATA.FixedSize }, buffer, false);

                        if (SetupApi.SetupDiGetDeviceInterfaceDetail(
                            Handle,
                            ref interfaceInfo,
                            buffer,
                            requiredSize,
                            ref requiredSize,
                            ref deviceInfo))
                        {
                            // Copy path from unmanaged memory
                            Int32 devicePathOffset = SP_DEVICE_INTERFACE_DETAIL_DATA.DevicePathOffset.ToInt32();
                            devicePath = Marshal.PtrToStringAuto(IntPtr.Add(buffer, devicePathOffset));
                        }
                        else
                        {
                            var errorMessage = 
                                String.Format(
                                "Unable to collect device interface detail to buffer {0}: {1}", 
                                requiredSize, 
                                Win32Error.GetLast());
                            logger.Error(errorMessage);
                        }

                        Marshal.FreeHGlobal(buffer);
                    }
                }

                deviceInterfaces.Add(new DeviceInterface(devicePath, deviceInfo, interfaceInfo, this));
            }

            return deviceInterfaces;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="classGuid">Class guid</param>
        /// <param name="flags">Flags</param>
        public DevicesList(Guid classGuid, DiGetClassFlags flags)
        {
            ClassGuid = classGuid;
            Handle = SetupApi.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, flags);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DevicesList()
        {
            if (IsValid)
            {
                SetupApi.SetupDiDestroyDeviceInfoList(Handle);
            }
        }

        /// <summary>
        /// Get present interfaces
        /// </summary>
        /// <param name="classGuid">class guid</param>
        /// <returns>Interfaces</returns>
        public static DevicesList PresentInterface(Guid classGuid)
        {
            // Present limits the set to devices attached now, and DeviceInterface makes classGuid
            // an interface class rather than a setup class.
            return new DevicesList(classGuid, DiGetClassFlags.DeviceInterface | DiGetClassFlags.Present);
        }

        /// <summary>
        /// LogManager names this logger after this source file and falls back to DummyLogger when
        /// Package.LoggerProvider is unset.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
    }
}
