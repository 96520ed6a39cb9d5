/*
 * Exposes a double-valued ordering priority.
 */
namespace Connecter
{
    public interface IOrderable
    {
        double OrderingPriority { get; }
    }
}
