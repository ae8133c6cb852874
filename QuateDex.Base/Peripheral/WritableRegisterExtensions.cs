using System.Collections;
using System.Threading.Tasks;

namespace QuateDex.Base.Peripheral
{
    /// <summary>
    /// Extension for IWritable interface.
    /// </summary>
	public static class WritableRegisterExtensions
	{
        /// <summary>
        /// Write value if it is different from Read value.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="register">Register object on the device.</param>
        /// <param name="value">Value to write.</param>
        /// <returns></returns>
		public async static Task WriteIfChangedAsync<T>(this IWritableRegister<T> register, T value)
		{
			// Compares with the cached Value, not a fresh device read. Arrays compare by content;
			// two nulls count as equal, which skips the write.
			if (!StructuralComparisons.StructuralEqualityComparer.Equals(register.Value, value))
				await register.WriteAsync(value);
		}
	}
}
