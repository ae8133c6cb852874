/*
 * Extends the base peripheral with a temperature that can be read and written, and TattoProperty
 * holds its property-change name.
 */
using QuateDex.Base.Peripheral;

namespace QuateDex.Base.Tatto
{
    public interface ITattoPeripheral : IPeripheralBase
    {
        float Temperature { get; }

        void ReadTemperature();

        void WriteTemperature(float value);
    }

    public static class TattoProperty
    {
        public const string Temperature = nameof(ITattoPeripheral.Temperature);
    }
}
