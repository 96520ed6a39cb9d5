/*
 * Signals an enumeration to go on or to stop; Continue is the default value.
 */
namespace sybelio.IO
{
	public enum EnumerationAction
	{
		Continue,
		Stop,
	}
}
