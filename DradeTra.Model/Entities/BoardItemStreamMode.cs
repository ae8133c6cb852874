/*
 * Stream modes for a board item: Disabled, Internal or Hid.
 */
namespace DradeTra.Model.Entities
{
	public enum BoardItemStreamMode
	{
		Disabled,
		Internal,
		Hid
    }
}
