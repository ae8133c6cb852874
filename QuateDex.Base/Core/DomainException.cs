/*
 * Exception that carries an integer code and an integer domain with its message; the parameterless
 * constructor leaves both at zero.
 */
using System;

namespace QuateDex.Base.Core
{
    public class DomainException : Exception
	{
		public readonly int Code;
		public readonly int Domain;

		public DomainException() { }

		public DomainException(int code, int domain, string message) : base(message) {
			Code = code;
			Domain = domain;
		}

		public DomainException(int code, int domain, string message, Exception inner)
			: base(message, inner) {
			Code = code;
			Domain = domain;
		}
	}
}
