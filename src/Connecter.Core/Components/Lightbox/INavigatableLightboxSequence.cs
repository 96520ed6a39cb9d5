/*
 * Asynchronous navigation through a lightbox sequence, by any object or by same-type object, each
 * returning a bool.
 */
using System.Threading.Tasks;

namespace Connecter.Components.Lightbox
{
	public interface INavigatableLightboxSequence
	{
		Task<bool> MoveToPreviousObjectAsync();
		Task<bool> MoveToNextObjectAsync();

		Task<bool> MoveToPreviousObjectOfTheSameTypeAsync();
		Task<bool> MoveToNextObjectOfTheSameTypeAsync();
	}
}
