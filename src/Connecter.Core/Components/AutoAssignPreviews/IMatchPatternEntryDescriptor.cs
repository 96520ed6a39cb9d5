/*
 * Describes a kind of entry: its sort priority, shown name, example, preview text, whether a value
 * can be typed, and its PatternEntryType.
 */
namespace Connecter.Components.AutoAssignPreviews
{
	public interface IMatchPatternEntryDescriptor
    {
		double OrderingPriority
		{
			get;
        }

		string EntryDisplayName
        {
			get;
        }

		string ExampleString
        {
			get;
        }

		string PreviewString
		{
			get;
        }

		bool IsEntryWritable
		{
			get;
        }

		PatternEntryType EntryType
		{
			get;
        }
	}
}
