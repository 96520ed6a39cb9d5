/*
 * Builds a match pattern entry by entry. Initialize seeds the entries and the active flag, entries
 * are added by type with an optional value, and PatternChanged reports changes. The CanAdd methods
 * let a caller check before adding, and the Add and Remove methods return a bool.
 */
using System.Collections.Generic;

namespace Connecter.Components.AutoAssignPreviews
{
	public interface IMatchPatternBuilder
    {
		IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
		{
			get;
        }

		IEnumerable<IMatchPatternEntryDescriptor> AllowedEntryDescriptors
		{
			get;
        }

		IEnumerable<IMatchPatternEntry> PatternEntries
		{
			get;
        }

		bool IsActive
		{
			get;
			set;
        }

		bool IsPatternEmpty
		{
			get;
        }

		bool IsPatternValid
		{
			get;
        }

		event MatchPatternChangedEventHandler PatternChanged;

		void Initialize(IEnumerable<IMatchPatternEntry> initialEntries, bool isActive);

		void ResetBuild();

		void StartBuild();

		bool CanAddMoreEntries();

		bool CanAddPatternEntry(PatternEntryType type);

		bool AddPatternEntry(PatternEntryType type);

		bool AddPatternEntry(PatternEntryType type, string value);

		/// <summary>
		/// The last entry is the only one that can be removed, so entries are taken off in reverse
		/// order of adding.
		/// </summary>
		bool RemoveLastEntry();
	}
}
