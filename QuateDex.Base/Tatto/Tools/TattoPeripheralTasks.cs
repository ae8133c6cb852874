/*
 * Runs the peripheral's ReadTemperature and WriteTemperature calls on the thread pool through
 * Task.Run and returns a task to await; anything they throw surfaces when that task is awaited.
 */
using System.Threading.Tasks;

namespace QuateDex.Base.Tatto.Tools
{
    public static class TattoPeripheralTasks
    {
        public static Task ReadTemperatureAsync(this ITattoPeripheral peripheral)
        {
            return Task.Run(() => peripheral.ReadTemperature());
        }

        public static Task WriteTemperatureAsync(this ITattoPeripheral peripheral, float value)
        {
            return Task.Run(() => peripheral.WriteTemperature(value));
        }
    }
}
