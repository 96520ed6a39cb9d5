/*
 * Asynchronous dialog contract that yields a rating selection result when awaited.
 */
using System.Threading.Tasks;

namespace Connecter.UI
{
	public interface IItemsRatingSelectorDialog
	{
		Task<ItemRatingSelectionResult> SelectRatingAsync();
	}
}
