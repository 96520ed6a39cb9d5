/*
 * Whether an enumeration continues or stops; Continue is the zero value.
 */
namespace sybelio.IO
{
    public enum EnumerationAction
    {
        Continue,
        Stop
    }
}
