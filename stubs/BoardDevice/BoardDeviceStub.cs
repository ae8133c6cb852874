// Stands in for the board hardware: a glove board reached over Bluetooth LE.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using QuateDex.BLE;
using QuateDex.Base.Board;

namespace QuateDex.Stubs.BoardDevice
{
    /// <summary>
    /// A board device with the board and battery services, answering requests like the board.
    /// </summary>
    public sealed class BoardDeviceStub : IDevice
    {
        private static readonly int[] SensorBitOffsets = { 0, 12, 24, 36, 48, 64, 76, 88, 100, 112 };

        private readonly object lockThis = new object();
        private readonly BoardFirmwareStub firmware;
        private readonly ServiceStub[] services;
        private readonly CharacteristicStub responseCharacteristic;
        private readonly CharacteristicStub subscribedDataCharacteristic;
        private readonly CharacteristicStub propertyChangeCharacteristic;
        private byte propertyChanges;

        /// <summary>
        /// Made from the name, so the same board keeps its uuid from one run to the next, as a real one does.
        /// </summary>
        public Guid Uuid { get; }

        public string Name { get; }

        public IReadOnlyList<IService> Services { get; private set; }

        public ConnectionStatus ConnectionStatus { get; private set; } = ConnectionStatus.Disconnected;

        public Dictionary<string, object> UserInfo { get; } = new Dictionary<string, object>();

        public event ConnectionStatusChangedEventHandler ConnectionStatusChanged;

        /// <summary>
        /// Percent given by the battery level characteristic.
        /// </summary>
        public byte BatteryLevel { get; set; } = 100;

        /// <summary>
        /// Every request the board took, as its number and its data (for registers: the register
        /// name bytes, then the value written).
        /// </summary>
        public IReadOnlyList<(byte Name, byte[] Data)> Requests => firmware.Requests;

        /// <summary>
        /// When set, alters each reply frame on its way to the central, as a noisy link would.
        /// </summary>
        public Func<byte[], byte[]> ReplyFilter { get; set; }

        /// <summary>
        /// A board named e.g. "RalberelGlove 1" whose firmware version and serial number registers
        /// answer the given text.
        /// </summary>
        public BoardDeviceStub(string name, string firmwareVersion, string serialNumber)
        {
            Name = name;
            Uuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name)));
            firmware = new BoardFirmwareStub(CommandReceived);
            firmware.SetRegister(14, Encoding.ASCII.GetBytes(firmwareVersion));
            firmware.SetRegister(15, Encoding.ASCII.GetBytes(serialNumber));

            var board = new ServiceStub(this, new Guid("0000FF05-3333-ACDA-0000-FF522EE73921"));
            board.Add(BoardUuid(0xF001), CharacteristicProperties.Write, null, RequestWritten);
            responseCharacteristic = board.Add(BoardUuid(0xF002), CharacteristicProperties.Notify, null, null);
            subscribedDataCharacteristic = board.Add(BoardUuid(0xF003), CharacteristicProperties.Notify, null, null);
            propertyChangeCharacteristic = board.Add(BoardUuid(0xF004), CharacteristicProperties.Read | CharacteristicProperties.Indicate, () => new[] { propertyChanges }, null);

            var battery = new ServiceStub(this, GuidConverter.GetBLEGuid(0x180F));
            battery.Add(GuidConverter.GetBLEGuid(0x2A19), CharacteristicProperties.Read | CharacteristicProperties.Notify, () => new[] { BatteryLevel }, null);

            services = new[] { board, battery };
        }

        /// <summary>
        /// Sets a register's raw value, e.g. 12 battery voltage or 17 temperature (float bytes).
        /// </summary>
        public void SetRegister(ushort name, byte[] value)
        {
            firmware.SetRegister(name, value);
        }

        /// <summary>
        /// Sends one stream sample on the subscribed-data characteristic. Values go out as floats
        /// in the given order (a quaternion as W, X, Y, Z); SensorsState packs its ten values.
        /// </summary>
        public void PushSample(BoardStreamType streamType, params float[] values)
        {
            byte[] payload;
            if (streamType == BoardStreamType.SensorsState)
            {
                payload = new byte[16];
                for (var i = 0; i < values.Length && i < SensorBitOffsets.Length; i++)
                {
                    // The board packs each reading as 256 * ln(value) + 1 in 12 bits; 0 means none.
                    var raw = values[i] < 1 ? 0u : (uint)Math.Min(4095, Math.Round(Math.Log(values[i]) * 256.0 + 1.0));
                    for (var bit = 0; bit < 12; bit++)
                    {
                        if ((raw >> bit & 1) != 0)
                        {
                            var position = SensorBitOffsets[i] + bit;
                            payload[position / 8] |= (byte)(1 << (position % 8));
                        }
                    }
                }
            }
            else
            {
                payload = new byte[values.Length * 4];
                for (var i = 0; i < values.Length; i++)
                {
                    Array.Copy(BitConverter.GetBytes(values[i]), 0, payload, i * 4, 4);
                }
            }

            var frame = new byte[payload.Length + 2];
            frame[0] = (byte)streamType;
            frame[1] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 2, payload.Length);
            subscribedDataCharacteristic.Notify(frame);
        }

        /// <summary>
        /// Flags changed properties and indicates them on the property-change characteristic until
        /// the central clears them.
        /// </summary>
        public void RaisePropertyChange(bool emulationState, bool batteryLevel, bool temperature)
        {
            byte changes;
            lock (lockThis)
            {
                propertyChanges |= (byte)((emulationState ? 1 : 0) | (batteryLevel ? 2 : 0) | (temperature ? 4 : 0));
                changes = propertyChanges;
            }
            propertyChangeCharacteristic.Notify(new[] { changes });
        }

        public Task DiscoverServicesAsync()
        {
            if (ConnectionStatus != ConnectionStatus.Connected)
            {
                throw new BleException("Device " + Name + " is not connected");
            }
            Services = services;
            return Task.CompletedTask;
        }

        public void Connect(ConnectionConfig config)
        {
            if (ConnectionStatus == ConnectionStatus.Connected)
            {
                return;
            }
            ConnectionStatus = ConnectionStatus.Connected;
            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(ConnectionStatus));
        }

        public void Disconnect()
        {
            if (ConnectionStatus == ConnectionStatus.Disconnected)
            {
                return;
            }
            // A dropped link ends every subscription.
            foreach (var service in services)
            {
                foreach (var characteristic in service.All)
                {
                    characteristic.IsNotifying = false;
                }
            }
            ConnectionStatus = ConnectionStatus.Disconnected;
            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(ConnectionStatus));
        }

        public void Dispose()
        {
        }

        private void RequestWritten(byte[] frame)
        {
            var reply = firmware.HandleFrame(frame);
            if (reply != null && ReplyFilter != null)
            {
                reply = ReplyFilter(reply);
            }
            if (reply != null)
            {
                responseCharacteristic.Notify(reply);
            }
        }

        /// <summary>
        /// Request 12 clears the property changes, which the board indicates with a zero notice.
        /// </summary>
        private void CommandReceived(byte name, byte[] data)
        {
            if (name != 12)
            {
                return;
            }
            lock (lockThis)
            {
                propertyChanges = 0;
            }
            propertyChangeCharacteristic.Notify(new byte[] { 0 });
        }

        private static Guid BoardUuid(ushort shortId)
        {
            var idBytes = BitConverter.GetBytes(shortId);
            return new Guid(new byte[] { idBytes[0], idBytes[1], 0x00, 0x00, 0x33, 0x33, 0xDA, 0xAC, 0x00, 0x00, 0xFF, 0x52, 0x2E, 0xE7, 0x39, 0x21 });
        }
    }
}
