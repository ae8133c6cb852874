/*
 * Contract for a connected board: its settings are exposed as register objects and its actions as
 * awaitable tasks. Only BatteryLevel, BatteryVoltage and Temperature are typed as
 * IReadableRegister, and FirmwareVersion is a plain value rather than a register; every other
 * setting has an IWritableRegister. Settings that repeat per item come as read-only lists of
 * registers. Triggers that need two indices come as grids indexed by x and y. Streamed data
 * arrives through the StreamReceived event rather than through registers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;

namespace QuateDex.Base.Board
{
    public interface IBoardPeripheral : IPeripheralBase, INotifyPropertyChanged, IDisposable
    {
        FirmwareVersion FirmwareVersion { get; }

        IWritableRegister<bool> MagnetismUsed { get; }
        IWritableRegister<bool> AutoGyroBiasUsed { get; }
        IWritableRegister<bool> AutoGyroBiasTared { get; }
        IWritableRegister<bool> AutoSleepDisabled { get; }

        IWritableRegister<StreamTimeslots> StreamTimeslots { get; }

        IReadableRegister<int> BatteryLevel { get; }
        IReadableRegister<float> BatteryVoltage { get; }
        IReadableRegister<float> Temperature { get; }

        IWritableRegister<string> SerialNumber { get; }
        IWritableRegister<byte[]> UserInfo { get; }
        IWritableRegister<BoardColor> IndicatorColor { get; }
        IWritableRegister<ImuConfig> ImuConfig { get; }

        IWritableRegister<CalibrationConfig> AccelerometerCalibration { get; }
        IWritableRegister<CalibrationConfig> MagnetometerCalibration { get; }
        IWritableRegister<CalibrationConfig> GyroCalibration { get; }

        IReadOnlyList<IWritableRegister<SensorDescriptor>> SensorDescriptors { get; }

        IWritableRegister<bool> EmulationState { get; }
        IWritableRegister<EmulationModes> EmulationModes { get; }

        IReadOnlyList<IWritableRegister<MotionLink>> MouseMotionLinks { get; }
        IReadOnlyList<IWritableRegister<MotionLink>> JoystickMotionLinks { get; }

        /// <summary>
        /// Indexed as [x, y] within Width by Height; the grid's size comes from the implementation,
        /// not from this interface.
        /// </summary>
        IReadOnlyGrid<IWritableRegister<KeyTrigger>> SensorTriggers { get; }
        Task CalibrateGyroAsync();
        Task RebootBoardAsync();
        Task TareAsync();
        Task ResetImuFilterAsync();
        Task CommitChangesAsync();
        Task BootToDFUAsync();
        Task ResetSettingsAsync();
        Task SetConnectionIntervalAsync(float value);
        event BoardStreamEventHandler StreamReceived;
        IReadOnlyList<IWritableRegister<AccelAxisInfo>> AccelAxisInfos { get; }
        IReadOnlyGrid<IWritableRegister<KeyTrigger>> AccelTriggers { get; }
        IReadOnlyList<IWritableRegister<InputAxisInfo>> InputAxisInfos { get; }
        IReadOnlyGrid<IWritableRegister<KeyTrigger>> InputAxisTriggers { get; }
        /// <summary>
        /// Barometer triggers need only one index, so they form a flat list, unlike the
        /// accelerometer and input-axis trigger grids.
        /// </summary>
        IReadOnlyList<IWritableRegister<KeyTrigger>> BarometerTriggers { get; }
    }
}
