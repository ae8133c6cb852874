using System;
using System.Runtime.InteropServices;
using System.Text;
using QuateDex.BLE;
using QuateDex.BLE.Winapi;
using Xunit;

namespace DradeTra.Tests.Winapi
{
    public class NativeConversionTests
    {
        [Fact]
        public void GetGuid_ExpandsShortUuidFromNativeLayout()
        {
            // IsShortUuid at offset 0, the 16-bit uuid at offset 4.
            var bytes = new byte[Marshal.SizeOf<BTH_LE_UUID>()];
            bytes[0] = 1;
            bytes[4] = 0x0F;
            bytes[5] = 0x18;
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            BTH_LE_UUID uuid;
            try
            {
                uuid = Marshal.PtrToStructure<BTH_LE_UUID>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }

            Assert.Equal(new Guid("0000180f-0000-1000-8000-00805f9b34fb"), BluetoothApis.GetGuid(uuid));
        }

        [Fact]
        public void GetGuid_ReturnsLongUuidAsIs()
        {
            var guid = new Guid("c2a4e6f0-1b3d-4f5a-8c9e-0d2b4f6a8c1e");
            var uuid = new BTH_LE_UUID() { IsShortUuid = false, LongUuid = guid };

            Assert.Equal(guid, BluetoothApis.GetGuid(uuid));
        }

        [Theory]
        [InlineData(234, unchecked((int)0x800700EA))]
        [InlineData(unchecked((int)0x80070005), unchecked((int)0x80070005))]
        public void GetWin32HR_MatchesNativeResults(int error, int expected)
        {
            Assert.Equal(expected, HR.GetWin32HR(unchecked((uint)error)));
        }

        [Fact]
        public void Characteristic_properties_follow_the_native_flags()
        {
            var impl = new BTH_LE_GATT_CHARACTERISTIC { IsReadable = true, IsWritable = true, IsSignedWritable = true };

            Assert.Equal(CharacteristicProperties.Read | CharacteristicProperties.Write | CharacteristicProperties.AuthenticatedSignedWrites,
                new Characteristic(impl, null).Properties);
        }

        [Fact]
        public void GetString_DecodesPaddedDeviceName()
        {
            var bytes = Encoding.Unicode.GetBytes("Sensor board\0\0");

            Assert.Equal("Sensor board", Win32.GetString(bytes));
        }
    }
}
