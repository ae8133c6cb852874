/*
 * Wraps a getter delegate and a setter delegate as an IReadWriteProperty, so each Value read or
 * write calls them directly with no caching.
 */
using System;

namespace DradeTra.Model.Core
{
	public class Property<T> : IReadWriteProperty<T>
	{
		public readonly Func<T> Getter;
		public readonly Action<T> Setter;
		public T Value
		{
			get => Getter();
			set => Setter(value);
		}

		public Property(Func<T> getter, Action<T> setter)
		{
			Getter = getter;
			Setter = setter;
		}

	}
}
