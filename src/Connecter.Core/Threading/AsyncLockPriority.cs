/*
 * Priority for acquiring an async lock; Low is the zero value.
 */
namespace Connecter.Threading
{
    public enum AsyncLockPriority
    {
        Low,
        Hight
    }
}
