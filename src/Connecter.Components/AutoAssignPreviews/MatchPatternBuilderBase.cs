/*
 * Keeps one lazily created MatchPattern whose allowed entry types come from the derived class's
 * ItemDescriptors. It edits that pattern under a cap of five entries, a descriptor lookup and the
 * pattern's own CanAppend check, and each reset, added entry and removed entry raises
 * PatternChanged. Entries given to Initialize are stored as clones and replayed by StartBuild
 * after the pattern is discarded, so StartBuild must follow Initialize for them to appear.
 * ResetBuild drops both the pattern and those entries, and the builder's active flag is copied
 * onto each new pattern.
 */
using Connecter.Components.AutoAssignPreviews;
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    internal abstract class MatchPatternBuilderBase: IMatchPatternBuilder
    {
        #region Private Fields

        /// <summary>
        /// Entries replayed into the pattern on each StartBuild; filled only by Initialize and
        /// emptied only by ResetBuild.
        /// </summary>
        private readonly List<MatchPatternEntry> mStartEntries;
        private MatchPattern mPattern;
        private Dictionary<PatternEntryType, IMatchPatternEntryDescriptor> mItemsDescriptorsLookup;
        private bool mIsActive;

        #endregion

        #region Concreate IMatchPatternBuilder Commom Properties

        public MatchPattern MatchPattern 
        {
            get
            {
                // Setting the pattern to null makes the next read build a fresh empty one with the
                // current active flag, which is how both reset methods start over.
                if (mPattern == null)
                {
                    mPattern = new MatchPattern(ItemDescriptors.Select(desc => desc.EntryType).ToArray());
                    mPattern.IsActive = IsActive;
                }
                return mPattern;
            }
            set
            {
                mPattern = value;
            }
        }

        private Dictionary<PatternEntryType, IMatchPatternEntryDescriptor> ItemsDescriptorsLookup
        {
            get
            {
                if (mItemsDescriptorsLookup == null)
                    mItemsDescriptorsLookup = ItemDescriptors.ToDictionary(pdescr => pdescr.EntryType);
                return mItemsDescriptorsLookup;
            }
        }

        #endregion

        #region Abstract Properties

        public abstract IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {
            get;
        }

        #endregion

        #region IMatchPatternBuilder Properties

        public virtual IEnumerable<IMatchPatternEntryDescriptor> AllowedEntryDescriptors
        {
            get
            {
                // Descriptors are looked up in the global PatternEntryDescriptors list rather than
                // in ItemDescriptors, and First throws if an allowed type has none there.
                return MatchPattern.AllowedEntryTypes.Select(ptype => PatternEntryDescriptors.Descriptors.First(descr => descr.EntryType == ptype));
            }
        }

        public IEnumerable<IMatchPatternEntry> PatternEntries
        {
            get
            {
                return MatchPattern.PatternEntries.AsEnumerable();
            }
        }

        public bool IsPatternEmpty
        {
            get
            {
                return MatchPattern.IsEmpty;
            }
        }

        public bool IsActive
        {
            get
            {
                return mIsActive;
            }
            set
            {
                // The flag is also kept here so a pattern recreated after a reset inherits it;
                // this setter creates the pattern if none exists yet.
                mIsActive = value;
                MatchPattern.IsActive = value;
            }
        }

        public virtual bool IsPatternValid
        {
            get
            {
                return !MatchPattern.IsEmpty;
            }
        }

        #endregion

        #region private methods

        private void RaisePatternChanged(MatchPatternAction action)
        {
            MatchPatternChangedEventHandler handler = PatternChanged;
            if (handler != null)
            {
                MatchPatternChangedEventArgs evArgs = new MatchPatternChangedEventArgs(action);
                handler(this, evArgs);
            }
        }

        #endregion

        #region IMatchPatternBuilder Events

        public event MatchPatternChangedEventHandler PatternChanged;

        #endregion

       

        #region public methods

        /// <summary>
        /// Both the IsActive setter and StartBuild read the abstract ItemDescriptors and call
        /// virtual code, so overrides run before any derived constructor body and must not depend
        /// on it.
        /// </summary>
        public MatchPatternBuilderBase()
        {
            IsActive = true;
            mStartEntries = new List<MatchPatternEntry>();
            StartBuild();
        }

        /// <summary>
        /// Adds to any start entries already stored rather than replacing them; each entry must be
        /// a MatchPatternEntry or the cast throws.
        /// </summary>
        public void Initialize(IEnumerable<IMatchPatternEntry> entriesToStart, bool isActive)
        {
            IsActive = isActive;

            foreach (var entry in entriesToStart)
            {
                mStartEntries.Add(((MatchPatternEntry)entry).Clone());
            }
        }

        #endregion

        #region IMatchPatternBuilder methods

        public void ResetBuild()
        {
            MatchPattern = null;
            RaisePatternChanged(MatchPatternAction.Reset);
            mStartEntries.Clear();
        }

        public void StartBuild()
        {
            MatchPattern = null;
            // Handlers get Reset before any start entry is replayed, then one EntryAdded for each
            // entry that is accepted.
            RaisePatternChanged(MatchPatternAction.Reset);

            OnStartBuild();
        }

        protected virtual void OnStartBuild()
        {
            foreach (var entry in mStartEntries)
            {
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
            // At most five entries: with five already present every add is refused.
            return PatternEntries.Count() < 5;
        }

        public bool AddPatternEntry(PatternEntryType type)
        {
            return AddPatternEntry(type, string.Empty);
        }

        public bool AddPatternEntry(PatternEntryType type, string value)
        {
            IMatchPatternEntryDescriptor descr = null;
            if (CanAddPetternEntry(type, out descr))
            {
                if (MatchPattern.Append(descr, value))
                {
                    RaisePatternChanged(MatchPatternAction.EntryAdded);
                    return true;
                }
            }
            return false;
        }

        public bool EditPatternEntry(IMatchPatternEntry entry, string newValue)
        {
            // Only entries currently in the pattern can be edited, and a successful edit raises no
            // PatternChanged event.
            if (PatternEntries.Contains(entry) && ((MatchPatternEntry)entry).SetValue(newValue))
                return true;
            return false;
        }

        public bool RemoveLastEntry()
        {
            if (MatchPattern.RemoveLastEntry())
            {
                RaisePatternChanged(MatchPatternAction.EntryRemoved);
                return true;
            }
            return false;
        }
        
        private bool CanAddPetternEntry(PatternEntryType type, out IMatchPatternEntryDescriptor descr)
        {
            descr = null;
            // The checks short-circuit in this order, so a type missing from ItemDescriptors is
            // refused before the pattern's CanAppend is asked.
            return CanAddMoreEntries() && ItemsDescriptorsLookup.TryGetValue(type, out descr)
                && MatchPattern.CanAppend(descr);
        }

        #endregion
    }
}
