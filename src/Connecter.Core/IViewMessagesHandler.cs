/*
 * Declares a handler whose only member is a parameterless Initialize call.
 */
namespace Connecter
{
    public interface IViewMessagesHandler
    {
        void Initialize();
    }
}
