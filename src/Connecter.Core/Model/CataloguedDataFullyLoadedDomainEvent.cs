using Connecter;

namespace Connecter.Model
{
	/// <summary>
	/// Broadcasted when the catalogued data has been fully loaded
	/// </summary>
	public sealed class CataloguedDataFullyLoadedDomainEvent : IDomainEvent
	{
	}
}
