/*
 * Runs a panel that builds one match pattern through an IMatchPatternBuilder. The user picks an
 * entry type from the available descriptors, may type a literal, and adds the entry to the
 * builder. The builder owns the pattern: when it raises PatternChanged, the handler copies its
 * entries into the bound entry list, a list of preview chips, the list of allowed descriptors and
 * a preview string. Removal always goes through the builder's RemoveLastEntry, so only the newest
 * entry row is marked removable. For file patterns (anything but Folders) the preview chips end
 * with an ".ext" placeholder, and new chips are inserted in front of it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Data;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;
using Connecter.Components.AutoAssignPreviews;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Each instance wraps one builder. After construction, the UI state changes from the property
    /// setters and from the PatternChanged handler.
    /// </summary>
    internal class AutoAssignPreviewsPatternBuilderViewModel : BaseViewModel
    {
        private readonly PatternType mPatternType;
        private readonly IMatchPatternBuilder mBuilder;

        #region Entries

        /// <summary>
        /// Assigning a descriptor also pushes its IsEntryWritable into the public IsEntryWritable
        /// property. That setter in turn clears the typed text and recomputes CanAddEntry.
        /// </summary>
        private IMatchPatternEntryDescriptor SelectedDescriptor
        {
            get { return mSelectedDescriptor; }
            set
            {
                mSelectedDescriptor = value;
                IsEntryWritable = mSelectedDescriptor.IsEntryWritable;
            }
        }

        private IMatchPatternEntryDescriptor mSelectedDescriptor;

        /// <summary>
        /// Models and Images both count as file patterns. Only Folders does not, and this decides
        /// whether the .ext preview placeholder is kept.
        /// </summary>
        private bool IsFilePatternBuilder => mPatternType != PatternType.Folders;

        #endregion

        public string Title { get; private set; }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            // Disabling resets the builder before StartBuild is called, while enabling only calls
            // StartBuild. In both cases the builder's IsActive follows this flag, and the add
            // command asks the UI to query CanExecute again.
            set
            {
                if (mIsEnabled == value) return;
                mIsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                if (!mIsEnabled)
                    mBuilder.ResetBuild();
                mBuilder.StartBuild();
                mBuilder.IsActive = mIsEnabled;
                if (mAddEntryToPatternCommand != null)
                    mAddEntryToPatternCommand.RaiseCanExecuteChanged();
            }
        }

        private bool mIsEnabled;

        public bool IsEntryWritable
        {
            get { return mIsEntryWritable; }
            set
            {
                // The requested value is ANDed with IsEnabled, so this flag is false whenever the
                // panel is disabled.
                bool val = value && IsEnabled;
                if (mIsEntryWritable == val) return;
                mIsEntryWritable = val;
                OnPropertyChanged(nameof(IsEntryWritable));
                // Leaving writable mode discards any typed literal. Through the ExactsEntryString
                // setter this also recomputes CanAddEntry before the line below overrides it.
                if (mIsEntryWritable == false)
                    ExactsEntryString = string.Empty;
                // A non-writable entry needs no text, so adding is offered at once. A writable one
                // starts with CanAddEntry false until text is typed.
                CanAddEntry = !mIsEntryWritable;
            }
        }

        private bool mIsEntryWritable;

        public bool CanAddEntry
        {
            get { return mCanAddEntry; }
            set
            {
                // Both the builder's capacity and IsEnabled gate the requested value. For example,
                // setting true while CanAddMoreEntries returns false stores false.
                bool val = value && mBuilder.CanAddMoreEntries() && IsEnabled;
                if (mCanAddEntry == val) return;
                mCanAddEntry = val;
                OnPropertyChanged(nameof(CanAddEntry));
            }
        }

        private bool mCanAddEntry;

        public string ExactsEntryString
        {
            get { return mExactsEntryString; }
            set
            {
                if (string.Equals(mExactsEntryString, value)) return;
                mExactsEntryString = value;
                OnPropertyChanged(nameof(ExactsEntryString));
                // Any non-empty text allows adding and empty text blocks it. This setter does not
                // look at the selected descriptor.
                CanAddEntry = !string.IsNullOrEmpty(mExactsEntryString);
            }
        }

        private string mExactsEntryString;

        /// <summary>
        /// Preview chips in pattern order. For file patterns the last chip is the .ext placeholder.
        /// </summary>
        private readonly ObservableCollectionEx<PatternEntryPreviewViewModel> mMatchPatternEntriesPreviews = new ObservableCollectionEx<PatternEntryPreviewViewModel>();
        private readonly ListCollectionView mMatchPatternEntriesPreviewsCollectionView;

        public ICollectionView MatchPatternEntriesPreviews => mMatchPatternEntriesPreviewsCollectionView;

        private readonly ObservableCollectionEx<PatternDescriptorViewModel> mAvailablePatternEntries;
        private readonly ListCollectionView mAvailablePatternEntriesCollectionView;

        public ICollectionView AvailablePatternEntries => mAvailablePatternEntriesCollectionView;

        /// <summary>
        /// Mirrors the builder's entries in order, with only the last one removable.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<PatternEntryViewModel> mPatternEntries;
        private readonly ListCollectionView mPatternEntriesCollectionView;

        public ICollectionView PatternEntries => mPatternEntriesCollectionView;

        public string MatchPatternPreview
        {
            get { return mMatchPatternPreview; }
            set
            {
                if (string.Equals(mMatchPatternPreview, value)) return;
                mMatchPatternPreview = value;
                OnPropertyChanged(nameof(MatchPatternPreview));
            }
        }

        private string mMatchPatternPreview;

        #region Command actions

        public System.Windows.Input.ICommand AddEntryToPatternCommand => mAddEntryToPatternCommand;

        private readonly DelegateCommand mAddEntryToPatternCommand;

        /// <summary>
        /// Writable descriptors pass the typed literal, and others are added by type alone. The
        /// collections are not touched here; the PatternChanged handler updates them.
        /// </summary>
        private void AddEntryToPatternAction()
        {
            bool isEntryWritable = SelectedDescriptor.IsEntryWritable;
            PatternEntryType entryType = SelectedDescriptor.EntryType;
            if (isEntryWritable)
                mBuilder.AddPatternEntry(entryType, ExactsEntryString);
            else
                mBuilder.AddPatternEntry(entryType);
        }

        private bool CanAddEntryToPattern()
        {
            return true;
        }

        #endregion

        public AutoAssignPreviewsPatternBuilderViewModel(string title, IMatchPatternBuilder builder, PatternType patternType)
        {
            mMatchPatternEntriesPreviewsCollectionView = new ListCollectionView(mMatchPatternEntriesPreviews);
            mPatternType = patternType;
            Title = title;
            mBuilder = builder;
            // Subscribed before the enable or reset below, so the handler is already attached when
            // those builder calls run.
            builder.PatternChanged += OnPatternChangedEventHandler;
            ExactsEntryString = string.Empty;
            mAddEntryToPatternCommand = new DelegateCommand(AddEntryToPatternAction, CanAddEntryToPattern);

            // setup entries list
            mAvailablePatternEntries = new ObservableCollectionEx<PatternDescriptorViewModel>();
            // The handler fills these two collections, so they are created before the builder is
            // enabled or reset below.
            mPatternEntries = new System.Collections.ObjectModel.ObservableCollection<PatternEntryViewModel>();

            // reset/enable if the builder is active
            bool isBuilderActive = builder.IsActive;
            // An already-active builder is taken over by enabling the panel, which calls
            // StartBuild. An inactive builder is only reset.
            if (isBuilderActive)
                IsEnabled = true;
            else
                mBuilder.ResetBuild();

            mAvailablePatternEntriesCollectionView = new ListCollectionView(mAvailablePatternEntries);
            // Selecting an available entry updates SelectedDescriptor, and with it writability and
            // the add state.
            mAvailablePatternEntriesCollectionView.CurrentChanged += OnPatternEntriesViewCurrentEntryChangedEventHandler;
            mPatternEntriesCollectionView = new ListCollectionView(mPatternEntries);

        }

        /// <summary>
        /// Concatenates each entry's literal (writable) or its descriptor's PreviewString, then
        /// appends a fixed extension: .max for Models, .jpg for Images, nothing for Folders. For
        /// example, literal "abc" followed by an entry previewing as "_01" gives "abc_01.jpg" for
        /// Images. With no entries the result is empty and gets no extension.
        /// </summary>
        private string BuildMatchPatternPreview(IEnumerable<IMatchPatternEntry> entries)
        {
            if (!entries.Any())
                return string.Empty;

            var sb = new StringBuilder();
            foreach (var entry in entries)
            {
                string entryStr = entry.Descriptor.IsEntryWritable ? entry.Value : entry.Descriptor.PreviewString;
                sb.Append(entryStr);
            }
            switch (mPatternType)
            {
                case PatternType.Models:
                    sb.Append(".max");
                    break;
                case PatternType.Images:
                    sb.Append(".jpg");
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drops this row and asks the builder to remove its last entry. The two agree because only
        /// the last row is ever marked removable. The EntryRemoved branch of the handler then trims
        /// the previews.
        /// </summary>
        private void RemovePatternEntry(PatternEntryViewModel entryVm)
        {
            mPatternEntries.Remove(entryVm);
            mBuilder.RemoveLastEntry();
        }

        /// <summary>
        /// Returns the descriptor behind the available list's current item.
        /// </summary>
        private IMatchPatternEntryDescriptor GetSelectedDescriptor()
        {
            var selectedFirstEntry = (PatternDescriptorViewModel)mAvailablePatternEntriesCollectionView.CurrentItem;
            return selectedFirstEntry.Descriptor;
        }

        #region Event handlers

        private void OnPatternEntriesViewCurrentEntryChangedEventHandler(object sender, System.EventArgs args)
        {
            SelectedDescriptor = GetSelectedDescriptor();
        }

        private void OnPatternChangedEventHandler(object sender, MatchPatternChangedEventArgs args)
        {
            // handle preview entries
            if (IsFilePatternBuilder && mMatchPatternEntriesPreviews.Count == 0)
            {
                // add extension placeholder for file patterns
                mMatchPatternEntriesPreviews.Add(new PatternEntryPreviewViewModel(".ext", string.Empty, string.Empty));
            }
            
            // An added entry is read back as the builder's last entry. All earlier rows lose
            // removability, so only the new row can be removed.
            if (args.Action == MatchPatternAction.EntryAdded)
            {
                var entry = mBuilder.PatternEntries.LastOrDefault();
                if (entry != null)
                {
                    // disable removal functionality on all entries except the last entry
                    foreach (var vm in mPatternEntries)
                        vm.IsRemovable = false;

                    // add new entry
                    var patternEntryViewModel = new PatternEntryViewModel(entry, true, RemovePatternEntry);
                    mPatternEntries.Add(patternEntryViewModel);

                    // The chip shows the literal for writable entries and the display name
                    // otherwise. The one-argument constructor wraps it as <value>.
                    var patternEntryPreviewViewModel = new PatternEntryPreviewViewModel(entry.Descriptor.IsEntryWritable ? entry.Value : entry.Descriptor.EntryDisplayName);
                    if (IsFilePatternBuilder)
                    {
                        // put entry before the last entry which represents the extension
                        mMatchPatternEntriesPreviews.Insert(mMatchPatternEntriesPreviews.Count - 1, patternEntryPreviewViewModel);
                    }
                    else
                    {
                        // Folder patterns have no placeholder, so chips are appended in order.
                        mMatchPatternEntriesPreviews.Add(patternEntryPreviewViewModel);
                    }
                }
            }
            else if (args.Action == MatchPatternAction.EntryRemoved)
            {
                // last entry can now be removed
                if (mPatternEntries.Count > 0)
                    mPatternEntries[mPatternEntries.Count - 1].IsRemovable = true;

                // if only ".ext" preview element left, clear all entries
                if (IsFilePatternBuilder)
                {
                    // Two chips means one entry plus .ext, so the whole strip is emptied,
                    // placeholder included. Otherwise the chip just before .ext is dropped:
                    // [<a>,<b>,.ext] becomes [<a>,.ext], and [<a>,.ext] becomes []. The
                    // placeholder is added again at the top of the next event.
                    if (mMatchPatternEntriesPreviews.Count == 2)
                        mMatchPatternEntriesPreviews.Clear();
                    else
                        mMatchPatternEntriesPreviews.RemoveAt(mMatchPatternEntriesPreviews.Count - 2);
                }
                // remove last entry
                else
                {
                    // Without a placeholder, the last chip belongs to the removed entry.
                    mMatchPatternEntriesPreviews.RemoveAt(mMatchPatternEntriesPreviews.Count - 1);
                }
            }
            
            // create/refresh available entries
            mAvailablePatternEntries.AddRemoveRange(mBuilder.AllowedEntryDescriptors
                .OrderBy(descr => descr.OrderingPriority).Select(descr => new PatternDescriptorViewModel(descr)), mAvailablePatternEntries.ToArray());

            // On reset, the first item descriptor is chosen when nothing is selected yet;
            // otherwise the selection is read again from the available list. Entries and chips are
            // then cleared, including a placeholder added at the top of this handler.
            if (args.Action == MatchPatternAction.Reset)
            {
                // resfresh selected descriptor
                if (SelectedDescriptor == null)
                    SelectedDescriptor = mBuilder.ItemDescriptors.First();
                else
                    SelectedDescriptor = GetSelectedDescriptor();

                mPatternEntries.Clear();
                mMatchPatternEntriesPreviews.Clear();
            }

            // Rebuilt from the builder's entries on every event, not from the chip list.
            MatchPatternPreview = BuildMatchPatternPreview(mBuilder.PatternEntries);

            // Recomputed after every pattern event because capacity can change. Adding needs
            // capacity and, for a writable descriptor, non-empty text, and the setter also ANDs
            // IsEnabled.
            CanAddEntry = mBuilder.CanAddMoreEntries() && (!SelectedDescriptor.IsEntryWritable || !string.IsNullOrEmpty(ExactsEntryString));
        }

        #endregion
    }

    /// <summary>
    /// A preview chip made of prefix, value and suffix. The one-argument form brackets the value as
    /// &lt;value&gt;, while the .ext placeholder uses an empty prefix and suffix.
    /// </summary>
    internal class PatternEntryPreviewViewModel : BaseViewModel
    {
        public string Prefix { get; private set; }
        public string Suffix { get; private set; }
        public string Value { get; private set; }

        public PatternEntryPreviewViewModel(string value)
            : this("<", value, ">")
        { }

        public PatternEntryPreviewViewModel(string prefix, string value, string suffix)
        {
            Prefix = prefix;
            Value = value;
            Suffix = suffix;
        }
    }

    /// <summary>
    /// Row for one pattern entry. Its remove command only calls the owner's callback, which does
    /// the actual removal.
    /// </summary>
    internal class PatternEntryViewModel : BaseViewModel
    {
        public IMatchPatternEntry Entry { get; private set; }

        public string Name
        {
            get { return mName; }
            set
            {
                if (string.Equals(mName, value)) return;
                mName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool IsRemovable
        {
            get { return mIsRemovable; }
            set
            {
                if (mIsRemovable == value) return;
                mIsRemovable = value;
                OnPropertyChanged(nameof(IsRemovable));
            }
        }

        private readonly Action<PatternEntryViewModel> mOnRemove;

        private string mName;
        private bool mIsRemovable;

        #region Remove command action

        public System.Windows.Input.ICommand RemoveCommand => mRemoveCommand;

        private readonly DelegateCommand mRemoveCommand;

        private void RemoveAction()
        {
            mOnRemove(this);
        }

        private bool CanRemove()
        {
            return true;
        }

        #endregion

        public PatternEntryViewModel(IMatchPatternEntry entry, bool isRemovable, Action<PatternEntryViewModel> onRemove)
        {
            Entry = entry;
            // The row name follows the same rule as the preview chip: the literal for writable
            // entries, the display name otherwise.
            if (entry.Descriptor.IsEntryWritable)
                mName = entry.Value;
            else
                mName = entry.Descriptor.EntryDisplayName;
            mIsRemovable = isRemovable;
            mOnRemove = onRemove;
            mRemoveCommand = new DelegateCommand(RemoveAction, CanRemove);
        }
    }

    /// <summary>
    /// Wraps a descriptor for the available-entries list, exposing its display name and example
    /// string.
    /// </summary>
    internal class PatternDescriptorViewModel : BaseViewModel
    {
        private readonly IMatchPatternEntryDescriptor mDescriptor;

        public IMatchPatternEntryDescriptor Descriptor => mDescriptor;
        public string Name => mDescriptor.EntryDisplayName;
        public string ShortExample => mDescriptor.ExampleString;

        public PatternDescriptorViewModel(IMatchPatternEntryDescriptor descriptor)
        {
            mDescriptor = descriptor;
        }
    }
}
