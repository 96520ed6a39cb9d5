/*
 * Empty marker interface that constrains which types MessageBus sends as messages.
 */
namespace Connecter
{
    public interface IMessage
    {

    }
}
