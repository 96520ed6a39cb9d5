/*
 * Receives an untyped context object after the implementer is constructed.
 */
namespace Connecter.Services
{
    public interface IContextAware
    {
        void InjectContext(object context);
    }
}
