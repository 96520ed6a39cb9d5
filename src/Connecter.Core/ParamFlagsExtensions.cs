/*
 * Lets descriptors ask whether their flags include the Persistable bit.
 */
namespace Connecter
{
    public static class ParamFlagsExtensions
    {
        public static bool IsPersistable(this ParamFlags flags)
        {
            return flags.HasFlag(ParamFlags.Persistable);
        }
    }
}
