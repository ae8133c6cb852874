/*
 * Property-name constants matching the Suite and Firmware members of IBoardProductsCollection.
 */
namespace DradeTra.Model.Entities
{
	public static class BoardProductsCollectionPropery
	{
		public const string Suite = "Suite";
		public const string Firmware = "Firmware";
	}
}
