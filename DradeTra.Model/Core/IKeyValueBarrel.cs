/*
 * String key-value store contract: values are written and read by key, then persisted with Commit.
 */
namespace DradeTra.Model.Core
{
	public interface IKeyValueBarrel
	{
		void WriteValue(string value, string key);
		string ReadValue(string key);
		void Commit();
	}
}
