/*
 * Empty marker interface; MessageBus accepts only implementing types as events.
 */
namespace Connecter
{
    public interface IDomainEvent
    {

    }
}
