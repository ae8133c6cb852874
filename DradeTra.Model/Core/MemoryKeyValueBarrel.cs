/*
 * Keeps key-value pairs in a dictionary for the object's lifetime only; Commit does nothing, so
 * nothing is ever persisted.
 */
using QuateDex.Base.Core;
using System.Collections.Generic;

namespace DradeTra.Model.Core
{
	public class MemoryKeyValueBarrel : IKeyValueBarrel
	{
        static readonly ILogger logger = LogManager.GetCurrentClassLogger();

		private readonly Dictionary<string, string> pairs = new Dictionary<string, string>();


		public string ReadValue(string key)
		{
			// A missing key leaves value at its default, so ReadValue returns null.
			pairs.TryGetValue(key, out var value);
			return value;
		}

		public void WriteValue(string value, string key)
		{
			// Overwrites any value already stored under the key.
			pairs[key] = value;
		}

		public void Commit(){}
	}
}
