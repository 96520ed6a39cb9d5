/*
 * One pattern entry: its descriptor and the value entered for it.
 */
namespace Connecter.Components.AutoAssignPreviews
{
	public interface IMatchPatternEntry
    {
		IMatchPatternEntryDescriptor Descriptor
		{
			get;
        }

		string Value
        {
			get;
        }
	}
}
