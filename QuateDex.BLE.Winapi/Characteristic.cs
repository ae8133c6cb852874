/*
 * Wraps one native GATT characteristic belonging to a Service, and reads, writes, discovers
 * descriptors and subscribes to value changes through BluetoothApis against service.File. The
 * public async methods run blocking private methods through Task.Run, so a BleException surfaces
 * as a faulted task. The cached value and descriptor list are replaced whole under lockThis.
 * EnableNotifications discovers descriptors if none are cached, writes the client configuration
 * descriptor, then registers a native callback that stores incoming values and raises
 * ValueChanged. DisableNotifications, Dispose and the finalizer undo the registration.
 */
using QuateDex.Base.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuateDex.BLE.Winapi
{
    internal sealed class Characteristic : ICharacteristic
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly Service service;
        /// <summary>
        /// Holds the delegate given to native code so it is not garbage-collected while the
        /// registration is live.
        /// </summary>
        private PFNBLUETOOTH_GATT_EVENT_CALLBACK valueCallback;
        private readonly object lockThis = new object();
        /// <summary>
        /// IntPtr.Zero means not registered. Kernel32.IsHandleValid on this handle decides whether
        /// register and unregister do anything.
        /// </summary>
        private IntPtr valueHandle = IntPtr.Zero;
        private bool disposed;

        public Guid Uuid { get; }
        /// <summary>
        /// Stays null until a read or a notification arrives. The cached array itself is returned.
        /// </summary>
        public byte[] Value
        {
            get
            {
                lock (lockThis)
                {
                    return value;
                }
            }
        }

        /// <summary>
        /// Rebuilt from the native flags on each access. Example: a readable, notifiable
        /// characteristic yields Read | Notify.
        /// </summary>
        public CharacteristicProperties Properties
        {
            get
            {
                CharacteristicProperties properties = 0;

                if (impl.HasExtendedProperties) properties |= CharacteristicProperties.ExtendedProperties;
                if (impl.IsBroadcastable) properties |= CharacteristicProperties.Broadcast;
                if (impl.IsIndicatable) properties |= CharacteristicProperties.Indicate;
                if (impl.IsNotifiable) properties |= CharacteristicProperties.Notify;
                if (impl.IsReadable) properties |= CharacteristicProperties.Read;
                if (impl.IsWritableWithoutResponse) properties |= CharacteristicProperties.WriteNoResponse;
                if (impl.IsWritable) properties |= CharacteristicProperties.Write;
                if (impl.IsSignedWritable) properties |= CharacteristicProperties.AuthenticatedSignedWrites;
                return properties;
            }
        }

        /// <summary>
        /// Stays null until DiscoverDescriptors completes. An empty list means discovery ran and
        /// found nothing.
        /// </summary>
        public IReadOnlyList<IDescriptor> Descriptors
        {
            get
            {
                lock (lockThis)
                {
                    return descriptors;
                }
            }
        }
        public IService Service => service;

        public event CharacteristicValueChangeEventHandler ValueChanged;

        private IReadOnlyList<IDescriptor> descriptors;
        /// <summary>
        /// Kept as a field because native calls take it by ref.
        /// </summary>
        private BTH_LE_GATT_CHARACTERISTIC impl;
        private byte[] value;

        public Characteristic(BTH_LE_GATT_CHARACTERISTIC impl, Service service)
        {
            this.impl = impl;
            this.service = service;

            Uuid = BluetoothApis.GetGuid(impl.CharacteristicUuid);
        }

        ~Characteristic()
        {
            // Runs on the finalizer thread. Dispose logs unregister failures instead of throwing,
            // so finalization does not raise.
            Dispose();
        }
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            // Any exception from unregistering is caught and logged, so Dispose itself does not
            // throw.
            try
            {
                UnregisterValueChangedEvent();
            }
            catch
            {
                logger.Error($"Unable to unregister from impl events on dealloc");
            }
            logger.Info($"Disposed characteristic {Uuid}");
        }

        private void ReadValue()
        {
            if (!service.IsValid)
            {
                throw new BleException("Service file handle is not valid");
            }
            // The first call passes size 0 and no buffer and is expected to fail with
            // ERROR_MORE_DATA, converted to an HRESULT, while reporting the needed byte count in
            // size. Any other result, including success, is treated as an error.
            var hr = BluetoothApis.BluetoothGATTGetCharacteristicValue(service.File, ref impl, 0,
                IntPtr.Zero, out var size, BluetoothGattFlag.ForceReadFromDevice);
            if (hr != HR.GetWin32HR(Win32Error.ERROR_MORE_DATA))
            {
                throw new BleException($"Unable to get value, {HR.GetString(hr)}");
            }
            byte[] data;
            int offset = BTH_LE_GATT_CHARACTERISTIC_VALUE.DataOffset.ToInt32();
            // A size no larger than the header offset means there is no payload. Example: with
            // offset 4, size 4 yields an empty array, while size 9 allocates 9 bytes.
            if (size > offset)
            {
                IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                hr = BluetoothApis.BluetoothGATTGetCharacteristicValue(service.File, ref impl, size,
                    ptr, out var _, BluetoothGattFlag.ForceReadFromDevice);
                // Every failure path frees ptr before throwing.
                if (hr != Win32Error.ERROR_SUCCESS)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                    throw new BleException($"Unable to get value, {HR.GetString(hr)}");
                }
                int sizeOffset = BTH_LE_GATT_CHARACTERISTIC_VALUE.DataSizeOffset.ToInt32();
                int dataOffset = BTH_LE_GATT_CHARACTERISTIC_VALUE.DataOffset.ToInt32();
                // Reads the DataSize header that the device filled into the buffer.
                var length = Utils.DecodeStruct<uint>(IntPtr.Add(ptr, sizeOffset));
                // Rejects a declared length that would run past the allocation. Example: size 9
                // with offset 4 allows at most 5 bytes.
                if (length + dataOffset > size)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                    throw new BleException($"Unable to get value, received suspicious size");
                }
                data = new byte[length];
                System.Runtime.InteropServices.Marshal.Copy(IntPtr.Add(ptr, dataOffset), data, 0, (int)length);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }
            else
            {
                data = new byte[0];
            }
            lock (lockThis)
            {
                value = data;
            }
        }

        private void WriteValue(byte[] value, bool writeWithoutResponse)
        {
            if (!service.IsValid)
            {
                throw new BleException("Service file handle is not valid");
            }
            int offset = BTH_LE_GATT_CHARACTERISTIC_VALUE.DataOffset.ToInt32();

            // DataSize carries the payload length. The Data byte is then overwritten by the
            // payload copy whenever the value is non-empty.
            var structure = new BTH_LE_GATT_CHARACTERISTIC_VALUE()
            {
                DataSize = (uint)value.Length
            };

            // Header plus payload, and never less than the whole struct that StructureToPtr writes.
            // Example: with DataOffset 4, a 5-byte value allocates 9 bytes, and an empty one 8.
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                Math.Max(offset + value.Length, System.Runtime.InteropServices.Marshal.SizeOf(structure)));
            // fDeleteOld is false because the memory was just allocated and holds no earlier
            // structure.
            System.Runtime.InteropServices.Marshal.StructureToPtr(structure, ptr, false);

            // The payload starts at DataOffset, overlaying the Data field and running past the end
            // of the struct.
            System.Runtime.InteropServices.Marshal.Copy(value, 0, IntPtr.Add(ptr, offset), value.Length);

            // A context of 0 means no reliable write. The flag is WriteWithoutResponse or none.
            var hr = BluetoothApis.BluetoothGATTSetCharacteristicValue(service.File, ref impl, ptr,
                0, writeWithoutResponse ? BluetoothGattFlag.WriteWithoutResponse : 0);
            // Freed before the result check, so both the success and failure paths release the
            // buffer.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            if (hr != Win32Error.ERROR_SUCCESS)
            {
                throw new BleException($"Unable to set value, {HR.GetString(hr)}");
            }
        }

        private void DiscoverDescriptors()
        {
            if (!service.IsValid)
            {
                throw new BleException("Service file handle is not valid");
            }
            // Uses the same two-call pattern. ERROR_NOT_FOUND is also accepted, and a reported
            // count of 0 skips the second call, leaving an empty list rather than null.
            var hr = BluetoothApis.BluetoothGATTGetDescriptors(service.File, ref impl, 0, null, out var size,
                BluetoothGattFlag.None);
            if ((hr != HR.GetWin32HR(Win32Error.ERROR_MORE_DATA)) && (hr != HR.GetWin32HR(Win32Error.ERROR_NOT_FOUND)))
            {
                throw new BleException($"Unable to get descriptors, {HR.GetString(hr)}");
            }
            BTH_LE_GATT_DESCRIPTOR[] buffer = new BTH_LE_GATT_DESCRIPTOR[size];
            if (size > 0)
            {
                hr = BluetoothApis.BluetoothGATTGetDescriptors(service.File, ref impl, size, buffer, out var _, BluetoothGattFlag.None);
                if (hr != Win32Error.ERROR_SUCCESS)
                {
                    throw new BleException($"Unable to get descriptors, {HR.GetString(hr)}");
                }
            }

            List<IDescriptor> list = new List<IDescriptor>();
            // One Descriptor is created per returned entry. Storing even an empty list stops
            // DiscoverDescriptorsIfNeeded from running discovery again.
            foreach (var i in buffer)
            {
                var d = new Descriptor(i, this);
                list.Add(d);
            }
            lock (lockThis)
            {
                descriptors = list;
            }
        }

        public Task DiscoverDescriptorsAsync()
        {
            return Task.Run(() => DiscoverDescriptors());
        }

        private void UpdateClientConfiguration(bool notify, bool indicate)
        {
            // With no descriptor list, or no client configuration descriptor, the method returns
            // without writing anything.
            if (Descriptors == null) return;
            var cfg = Descriptors.FirstOrDefault(x => (x as Descriptor).IsClientConfiguration) as Descriptor;
            if (cfg == null) return;
            var descriptor = cfg.Impl;

            var value = new BTH_LE_GATT_DESCRIPTOR_VALUE();
            value.DescriptorType = BTH_LE_GATT_DESCRIPTOR_TYPE.ClientCharacteristicConfiguration;
            value.Payload.ClientConfiguration.IsSubscribeToIndication = indicate;
            value.Payload.ClientConfiguration.IsSubscribeToNotification = notify;

            // The value struct is marshalled into fresh unmanaged memory, which is freed right
            // after the native call.
            var ptr = Utils.AllocHGlobal<BTH_LE_GATT_DESCRIPTOR_VALUE>(value);
            var hr = BluetoothApis.BluetoothGATTSetDescriptorValue(service.File, ref descriptor, ptr, BluetoothGattFlag.None);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            if (hr != Win32Error.ERROR_SUCCESS)
            {
                throw new BleException($"Unable to set descriptor value, {HR.GetString(hr)}");
            }
        }

        private void DiscoverDescriptorsIfNeeded()
        {
            if (Descriptors == null) DiscoverDescriptors();
        }

        private void RegisterValueChangedEvent()
        {
            // Returns early when already registered, so repeated enables do not stack native
            // registrations.
            if (Kernel32.IsHandleValid(valueHandle)) return;
            var callback = new PFNBLUETOOTH_GATT_EVENT_CALLBACK(ValueUpdated);
            // The registration block names this single characteristic. It is needed only for the
            // duration of the register call.
            IntPtr ptr = Utils.AllocHGlobal(new BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION()
            {
                Characteristics = impl,
                NumCharacteristics = 1
            });
            var hr = BluetoothApis.BluetoothGATTRegisterEvent(service.File, BTH_LE_GATT_EVENT_TYPE.CharacteristicValueChangedEvent,
                ptr, callback, IntPtr.Zero, out var handle, BluetoothGattFlag.None);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            if (hr != Win32Error.ERROR_SUCCESS)
            {
                throw new BleException($"Unable to register event, {HR.GetString(hr)}");
            }
            // The delegate and handle are stored together, keeping the delegate referenced for
            // exactly as long as the handle is valid.
            lock (lockThis)
            {
                valueCallback = callback;
                valueHandle = handle;
            }
        }
        private void UnregisterValueChangedEvent()
        {
            // Returns when nothing is registered, so DisableNotifications and repeated Dispose
            // calls make no native call.
            if (!Kernel32.IsHandleValid(valueHandle)) return;
            var valueHr = BluetoothApis.BluetoothGATTUnregisterEvent(valueHandle, BluetoothGattFlag.None);
            if (valueHr != Win32Error.ERROR_SUCCESS)
            {
                throw new BleException($"Unable to get value, {HR.GetString(valueHr)}");
            }
            lock (lockThis)
            {
                valueCallback = null;
                valueHandle = IntPtr.Zero;
            }
        }

        private void EnableNotifications(bool useIndicationIfAvailable)
        {
            if (!service.IsValid)
            {
                throw new BleException("Service file handle is not valid");
            }
            if (!impl.IsNotifiable && !impl.IsIndicatable)
            {
                throw new BleException($"Characteristic is not notifiable");
            }
            DiscoverDescriptorsIfNeeded();
            // Notification follows the characteristic's Notify flag, while indication needs both
            // the request and support. Example: with both supported and useIndicationIfAvailable
            // false, this writes notify true and indicate false.
            UpdateClientConfiguration(impl.IsNotifiable, useIndicationIfAvailable && impl.IsIndicatable);
            // Registration happens only after the configuration descriptor write succeeds, because
            // that write throws on failure.
            RegisterValueChangedEvent();
        }

        private void DisableNotifications()
        {
            // Unregisters first, so no callback arrives while the configuration descriptor is
            // being cleared.
            UnregisterValueChangedEvent();
            UpdateClientConfiguration(false, false);
        }

        private void ValueUpdated(BTH_LE_GATT_EVENT_TYPE type, IntPtr value, IntPtr context)
        {
            // Runs on a native callback thread. The event struct points at a value header laid out
            // like BTH_LE_GATT_CHARACTERISTIC_VALUE.
            IntPtr ptr = Utils.DecodeStruct<BLUETOOTH_GATT_VALUE_CHANGED_EVENT>(value).CharacteristicValue;
            int sizeOffset = BTH_LE_GATT_CHARACTERISTIC_VALUE.DataSizeOffset.ToInt32();
            int dataOffset = BTH_LE_GATT_CHARACTERISTIC_VALUE.DataOffset.ToInt32();
            var length = Utils.DecodeStruct<uint>(IntPtr.Add(ptr, sizeOffset));
            var data = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(IntPtr.Add(ptr, dataOffset), data, 0, (int)length);
            lock (lockThis)
            {
                this.value = data;
            }

            // Raised outside the lock, and the handler receives the same array that Value now
            // returns.
            var e = new CharacteristicValueChangedEventArgs(data);
            ValueChanged?.Invoke(this, e);
        }

        public Task DisableNotificationsAsync()
        {
            return Task.Run(() => DisableNotifications());
        }

        public Task EnableNotificationsAsync(bool useIndicationIfAvailable = false)
        {
            return Task.Run(() => EnableNotifications(useIndicationIfAvailable));
        }

        /// <summary>
        /// The blocking native work runs on the thread pool, and exceptions surface through the
        /// returned task.
        /// </summary>
        public Task ReadValueAsync()
        {
            return Task.Run(() => ReadValue());
        }

        public Task WriteValueAsync(byte[] value, bool writeWithoutResponse = false)
        {
            return Task.Run(() => WriteValue(value, writeWithoutResponse));
        }
    }
}
