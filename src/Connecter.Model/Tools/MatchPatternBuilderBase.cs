/*
 * Holds the shared state of a pattern builder: a lazily created pattern limited to the subclass's
 * entry types, a list of start entries, and an active flag mirrored into the pattern. Initialize
 * stores clones of entries, StartBuild discards the pattern and replays them, and ResetBuild also
 * forgets them. Every add passes a five-entry cap, a known-type check and the pattern's CanAppend,
 * and successful changes raise PatternChanged.
 */
using Connecter.Tools;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Tools
{
    abstract class MatchPatternBuilderBase : IMatchPatternBuilder
    {
        /// <summary>
        /// Cloned entries that each StartBuild replays; only ResetBuild clears them.
        /// </summary>
        private readonly List<MatchPatternEntry> mStartEntries;
        private MatchPattern mPattern;
        private Dictionary<PatternEntryType, IMatchPatternEntryDescriptor> mItemsDescriptorsLookup;
        private bool mIsActive;

        public abstract IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors { get; }

        public MatchPattern MatchPattern
        {
            get
            {
                // A null pattern, left by StartBuild or ResetBuild, is rebuilt here empty with the
                // current IsActive.
                if (mPattern == null)
                {
                    mPattern = new MatchPattern(ItemDescriptors.Select(desc => desc.EntryType).ToArray());
                    mPattern.IsActive = IsActive;
                }
                return mPattern;
            }
            set { mPattern = value; }
        }

        private Dictionary<PatternEntryType, IMatchPatternEntryDescriptor> ItemsDescriptorsLookup
        {
            get
            {
                if (mItemsDescriptorsLookup == null)
                {
                    // Built once from ItemDescriptors; ToDictionary throws if two descriptors
                    // share an EntryType.
                    mItemsDescriptorsLookup = ItemDescriptors.ToDictionary(pdescr => pdescr.EntryType);
                }
                return mItemsDescriptorsLookup;
            }
        }

        public virtual IEnumerable<IMatchPatternEntryDescriptor> AllowedEntryDescriptors =>
            MatchPattern.AllowedEntryTypes.Select(ptype => PatternEntryDescriptors.Descriptors.First(descr => descr.EntryType == ptype));

        public IEnumerable<IMatchPatternEntry> PatternEntries => MatchPattern.PatternEntries;

        public bool IsPatternEmpty => MatchPattern.IsEmpty;

        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                mIsActive = value;
                // Reading MatchPattern here creates the pattern if none exists yet.
                MatchPattern.IsActive = value;
            }
        }

        public virtual bool IsPatternValid => !MatchPattern.IsEmpty;

        public event MatchPatternChangedEventHandler PatternChanged;

        public MatchPatternBuilderBase()
        {
            // active by default...
            IsActive = true;

            // mStartEntries must exist before StartBuild, because OnStartBuild iterates it; the
            // pattern created by IsActive above is discarded there.
            mStartEntries = new List<MatchPatternEntry>();
            StartBuild();
        }

        public void Initialize(IEnumerable<IMatchPatternEntry> entriesToStart, bool isActive)
        {
            // Entries are only stored, appended to any earlier ones, and appear in the pattern at
            // the next StartBuild; each must be a MatchPatternEntry or the cast throws.
            IsActive = isActive;
            foreach (var entry in entriesToStart)
            {
                mStartEntries.Add(((MatchPatternEntry)entry).Clone());
            }
        }

        public void ResetBuild()
        {
            MatchPattern = null;
            RaisePatternChanged(MatchPatternAction.Reset);
            // Clearing the start entries means the next StartBuild yields an empty pattern.
            mStartEntries.Clear();
        }

        public void StartBuild()
        {
            MatchPattern = null;
            RaisePatternChanged(MatchPatternAction.Reset);
            OnStartBuild();
        }

        protected virtual void OnStartBuild()
        {
            foreach (var entry in mStartEntries)
            {
                // Entries that fail the add checks, such as a sixth one, are dropped silently.
                AddPatternEntry(entry.Descriptor.EntryType, entry.Value);
            }
        }

        public bool CanAddPatternEntry(PatternEntryType type)
        {
            IMatchPatternEntryDescriptor descr = null;
            return CanAddPetternEntry(type, out descr);
        }

        public bool CanAddMoreEntries()
        {
            // The cap is five: with four entries one more may be added, with five none.
            return PatternEntries.Count() < 5;
        }

        public bool AddPatternEntry(PatternEntryType type)
        {
            return AddPatternEntry(type, string.Empty);
        }

        public bool AddPatternEntry(PatternEntryType type, string value)
        {
            IMatchPatternEntryDescriptor itemDescriptor = null;
            if (CanAddPetternEntry(type, out itemDescriptor)
                && MatchPattern.Append(itemDescriptor, value))
            {
                RaisePatternChanged(MatchPatternAction.ItemAdded);
                return true;
            }
            return false;
        }
        public bool EditPatternEntry(IMatchPatternEntry entry, string newValue)
        {
            // Only entries of the current pattern can be edited, and no PatternChanged is raised.
            if (PatternEntries.Contains(entry) && ((MatchPatternEntry)entry).SetValue(newValue))
            {
                return true;
            }
            return false;
        }

        public bool RemoveLastEntry()
        {
            if (MatchPattern.RemoveLastEntry())
            {
                RaisePatternChanged(MatchPatternAction.ItemRemoved);
                return true;
            }
            return false;
        }

        private bool CanAddPetternEntry(PatternEntryType type, out IMatchPatternEntryDescriptor descr)
        {
            descr = null;
            // The checks run in this order; descr stays null when the type is not among
            // ItemDescriptors.
            return CanAddMoreEntries()
                && ItemsDescriptorsLookup.TryGetValue(type, out descr)
                && MatchPattern.CanAppend(descr);
        }

        private void RaisePatternChanged(MatchPatternAction action)
        {
            // Copying the delegate first keeps an unsubscribe between the check and the call from
            // causing a null invocation.
            var callback = PatternChanged;
            if (callback != null) callback(this, new MatchPatternChangedEventArgs(action));
        }
    }
}
