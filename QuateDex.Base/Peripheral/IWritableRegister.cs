using System.Threading.Tasks;

namespace QuateDex.Base.Peripheral
{
    /// <summary>
    /// Устройство умеет выполнять запись в регистр
    /// </summary>
    public interface IWritableRegister<T> : IReadableRegister<T>
    {
        /// <summary>
        /// Записать в регистр
        /// </summary>
        /// <param name="value">Значение</param>
        Task WriteAsync(T value);
    }
}
