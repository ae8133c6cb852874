using System.Threading.Tasks;

namespace QuateDex.Base.Peripheral
{
    /// <summary>
    /// Устройство умеет выполнять чтение из регистра
    /// </summary>
    public interface IReadableRegister<T>
    {
        /// <summary>
        /// Считать данные
        /// </summary>
        Task ReadAsync();

        /// <summary>
        /// Текущее значение
        /// </summary>
        T Value { get; }
    }
}
