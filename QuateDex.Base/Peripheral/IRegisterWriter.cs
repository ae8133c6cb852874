using System.Threading.Tasks;

namespace QuateDex.Base.Peripheral
{
    /// <summary>
    /// Writes values held by the implementation, unlike IWritableRegister, which takes the value as
    /// an argument.
    /// </summary>
    public interface IRegisterWriter<T>
    {
        /// <summary>
        /// Записать в устройство
        /// </summary>
        Task WriteAsync();
    }
}
