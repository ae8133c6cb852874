/*
 * Delegate type for a data-request callback that receives only the sender.
 */
namespace DradeTra.Model.Entities
{
	public delegate void BoardItemDataRequested(object sender);
}
