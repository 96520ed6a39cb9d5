using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    /// <summary>
    /// Base for builders that assemble a MatchPattern one entry at a time from the descriptors a
    /// derived class allows. PatternChanged is raised on every reset, append and removal.
    /// </summary>
    abstract class MatchPatternBuilderBase: IMatchPatternBuilder
    {
        private readonly List<MatchPatternEntry> mIntialEntries;

        private MatchPattern mMatchPattern;
        private Dictionary<PatternEntryType, IMatchPatternEntryDescriptor> mItemsDescriptorsLookup;        
        private bool mIsActive;


        public MatchPattern MatchPattern
        {
            get
            {
                // The pattern is created lazily, so StartBuild and ResetBuild only need to null
                // it. A fresh pattern takes the current IsActive flag.
                if (mMatchPattern == null)
                {
                    mMatchPattern = new MatchPattern(ItemDescriptors.Select(desc => desc.EntryType).ToArray());
                    mMatchPattern.IsActive = IsActive;
                }
                    

                return mMatchPattern;
            }
            set
            {
                mMatchPattern = value;
            }

        }

        private Dictionary<PatternEntryType, IMatchPatternEntryDescriptor> ItemsDescriptorsLookup
        {
            get
            {
                if (mItemsDescriptorsLookup == null)
                {
                    // Built once and cached. ToDictionary throws if two of ItemDescriptors share
                    // an EntryType, so derived classes must list each type once.
                    mItemsDescriptorsLookup = ItemDescriptors.ToDictionary(pdescr => pdescr.EntryType);                    
                }
                return mItemsDescriptorsLookup;
            }
        }

        /// <summary>
        /// Item descriptors implemented in derived class for this pattern.
        /// </summary>
        public abstract IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors { get; }

        public virtual IEnumerable<IMatchPatternEntryDescriptor> AllowedEntryDescriptors
         {
           get
           {
               // First throws if an allowed entry type has no descriptor in
               // PatternEntryDescriptors.Descriptors.
               return MatchPattern.AllowedEntryTypes.Select(ptype => PatternEntryDescriptors.Descriptors.First(descr => descr.EntryType == ptype));                                  
           }            
         } 

        public IEnumerable<IMatchPatternEntry> PatternEntries
        {
            get { return MatchPattern.PatternEntries; }
        }

        public bool IsPatternEmpty
        {
            get { return MatchPattern.IsEmpty; }
        }

        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                mIsActive = value;
                // Reading MatchPattern here creates the pattern if none exists yet, so this
                // assignment never sees null.
                MatchPattern.IsActive = value;
            }
        }

        public virtual bool IsPatternValid
        {
            get { return !MatchPattern.IsEmpty; }
        }

        public MatchPatternBuilderBase()
        {
            // The list must be created before StartBuild, because OnStartBuild iterates it.
            IsActive = true;
            mIntialEntries = new List<MatchPatternEntry>();
            StartBuild();
        }

        /// <summary>
        /// Only records the entries; they take effect on the next StartBuild. Calls accumulate
        /// entries until ResetBuild clears them. Any entry that is not a MatchPatternEntry makes
        /// the cast throw.
        /// </summary>
        public void Initialize(IEnumerable<IMatchPatternEntry> initialEntries, bool isActive)
        {                        
            IsActive = isActive;
            foreach (var entry in initialEntries)
                mIntialEntries.Add((MatchPatternEntry)entry);
        }
        

        #region Events

        /// <summary>
        /// Fires when pattern builder's contents changed. <see cref="MatchPatternChangedEventArgs"/>      
        /// </summary>
        public event MatchPatternChangedEventHandler PatternChanged;

        #endregion

        /// <summary>
        /// Restarts building process for this pattern-
        /// </summary>
        public void ResetBuild()
        {
            MatchPattern = null;
            RaisePatternChanged(MatchPatternAction.Reset);
            // Unlike StartBuild, this drops the initial entries, so a later StartBuild yields an
            // empty pattern.
            mIntialEntries.Clear();
        }

        /// <summary>
        /// Starts building process for this pattern.
        /// </summary>
        public void StartBuild()
        {
            // Listeners get Reset first, then one Append for each initial entry that OnStartBuild
            // re-adds.
            MatchPattern = null;
            RaisePatternChanged(MatchPatternAction.Reset);
            OnStartBuild();
        }

        public bool CanAddPatternEntry(PatternEntryType type)
        {
            IMatchPatternEntryDescriptor descr = null;
            return CanAddPetternEntry(type, out descr);
        }

        public bool CanAddMoreEntries()
        {
            // A pattern holds at most 5 entries; further additions are refused.
            return PatternEntries.Count() < 5;
        }

        /// <summary>
        /// Adds a pattern entry to the pattern. <see cref="PatternEntryType"/> 
        /// </summary>              
        public bool AddPatternEntry(PatternEntryType type)
        {
            return AddPatternEntry(type, string.Empty);
        }


        /// <summary>
        /// Adds a pattern entry to the pattern. <see cref="PatternEntryType"/> 
        /// </summary>              
        public bool AddPatternEntry(PatternEntryType type, string value)
        {
            IMatchPatternEntryDescriptor descr = null;
            // Returns false without raising an event when the pattern is full, when the type is
            // not offered by this builder, or when the pattern refuses the descriptor.
            if (CanAddPetternEntry(type, out descr))
            {
                var res = MatchPattern.Append(descr, value);
                if (res)
                    RaisePatternChanged(MatchPatternAction.Append);
                return res;
            }
            else
                return false;
        }

        /// <summary>
        /// Remove the last entry from the pattern.
        /// </summary>        
        public bool RemoveLastEntry()
        {
            if (MatchPattern.RemoveLastEntry())
            {
                RaisePatternChanged(MatchPatternAction.RemoveLast);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Called when builder starts over from the scratch.
        /// </summary>
        protected virtual void OnStartBuild()
        {
            // The result of each add is ignored, so initial entries this builder does not allow,
            // or entries past the 5-entry limit, are dropped silently.
            foreach (var entry in mIntialEntries)
            {
                AddPatternEntry(entry.Descriptor.EntryType, entry.Value);
            }
        }

        #region

        private bool CanAddPetternEntry(PatternEntryType type, out IMatchPatternEntryDescriptor descr)
        {
            descr = null;
            // Short-circuits in this order; descr stays null whenever the limit is reached or the
            // type is unknown.
            return CanAddMoreEntries() &&
                   ItemsDescriptorsLookup.TryGetValue(type, out descr) &&
                   MatchPattern.CanAppend(descr);
        }

        

        private void RaisePatternChanged(MatchPatternAction action)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // null the handler.
            var eventHandler = PatternChanged;
            if (eventHandler != null)
            {
                var eventArgs = new MatchPatternChangedEventArgs(action);
                eventHandler(this, eventArgs);
            }
        }
        #endregion
    }
}
