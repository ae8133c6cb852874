/*
 * Generic contract exposing one readable and writable Value of type T.
 */
namespace DradeTra.Model.Core
{
	public interface IReadWriteProperty<T>
	{
		T Value { get; set; }
	}
}
