/*
 * Adds null-tolerant checks on Priority, where null counts as none, and IsNotNullOrNone is the
 * negation of IsNullOrNone.
 */
namespace Connecter
{
    public static class PriorityExtensions
    {
        public static bool IsNullOrNone(this Priority priority)
        {
            return priority == null || priority.IsNone;
        }

        public static bool IsNotNullOrNone(this Priority priority)
        {
            return !priority.IsNullOrNone();
        }
    }
}
