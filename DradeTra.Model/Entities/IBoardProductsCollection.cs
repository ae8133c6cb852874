/*
 * Exposes Suite and Firmware products, with change notification through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace DradeTra.Model.Entities
{
	public interface IBoardProductsCollection : INotifyPropertyChanged
	{
		BoardProduct Suite { get; }
		BoardProduct Firmware { get; }
    }
}
