/*
 * Marker domain event with no data; subscribers react to its type alone.
 */
using Connecter;

namespace Connecter.Model
{
	public sealed class NewIconsLoaded : IDomainEvent
	{
	}
}
