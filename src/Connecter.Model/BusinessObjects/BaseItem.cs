/*
 * Models one file item: its path, its catalogue data (ID, Guid, description, rating and feedback
 * flag), and its tags, image previews, versions and custom properties. Most public changes take an
 * ITransaction. They record an undo entry (RegisterChange or RegisterPropertyChange) and add
 * domain events, and RevertChanges replays those entries newest first to roll the item back. The
 * Load methods fill the item from stored data, and most of them add no transaction entries. Tags,
 * previews and versions each have their own write lock, and each of these collections is replaced
 * by a new instance rather than changed in place. Every change is wrapped in
 * PropertyChanging/PropertyChanged notifications so that bound views can follow it.
 */
using Connecter.IO;
using Connecter.Model.Items;
using sybelio;
using sybelio.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
   /// <summary>
   /// Two items are equal when their FilePath values are equal; ID, tags and previews play no part
   /// in equality.
   /// </summary>
   public sealed class BaseItem : NotifyingPropertyChangeObject, ITransactionalObject, IBaseItem, IContainsPreviews, IContainCustomProperties, IEquatable<IBaseItem>, IEquatable<BaseItem>
   {
       /// <summary>
       /// -1 when built without an entity, 0 after UncatalogueCore, and the entity's ID once
       /// catalogued.
       /// </summary>
       public long ID { get; private set; }
       public Guid Guid { get; private set; }
       /// <summary>
       /// Stored rather than derived, so the tag methods must keep it in step with mTags and raise
       /// its notifications themselves.
       /// </summary>
       public bool HasTags { get; private set; }
       public int TagsCount { get { return mTags.Count; } }
       /// <summary>
       /// Both -1 and 0 read as not catalogued, so an uncatalogued item and a freshly constructed
       /// one behave alike here.
       /// </summary>
       public bool IsCatalogued { get { return ID > 0; } }

       public FilePath FilePath { get; private set; }
       public FileName FileName { get; private set; }
       public FileExtension Extension { get; private set; }
       public DirectoryPath DirectoryPath { get; private set; }

       private string mDescription;
       /// <summary>
       /// The setter compares with String.Equals, so setting the same text, or null over null,
       /// raises no notification.
       /// </summary>
       public string Description
       {
           get { return mDescription; }
           private set
           {
               if (String.Equals(mDescription, value))
                    return;

               OnPropertyChanging(nameof(Description));

               mDescription = value;

               OnPropertyChanged(nameof(Description));
           }
       }

       private bool mIsHidden;
       public bool IsHidden
       {
           get { return mIsHidden; }
           set
           {
               if (mIsHidden == value)
                   return;

               OnPropertyChanging(nameof(IsHidden));
               
               mIsHidden = value;
               
               OnPropertyChanged(nameof(IsHidden));
           }
       }

       private bool mIsStarred;
       public bool IsStarred
       {
           get { return mIsStarred; }
           set
           {
               if (mIsStarred == value)
                   return;

               OnPropertyChanging(nameof(IsStarred));
               
               mIsStarred = value;
               
               OnPropertyChanged(nameof(IsStarred));
           }
       }

        private bool mIsFileMissingInFS;
        /// <summary>
        /// Publishes ItemMissingInFSChanged on the message bus after the property notifications,
        /// and only when the value really changes.
        /// </summary>
        public bool IsFileMissingInFS
        {
            get { return mIsFileMissingInFS; }
            set
            {
                if (mIsFileMissingInFS == value)
                    return;

                OnPropertyChanging(nameof(IsFileMissingInFS));

                mIsFileMissingInFS = value;

                OnPropertyChanged(nameof(IsFileMissingInFS));

                MessageBus.PublishEvent(new ItemMissingInFSChanged(this));
            }
        }

        private bool mHasFeedback;
        /// <summary>
        /// Only PropertyChanged is raised for this property.
        /// </summary>
        public bool HasFeedback
        {
            get { return mHasFeedback; }
            set
            {
                if (mHasFeedback == value)
                    return;

                mHasFeedback = value;

                OnPropertyChanged(nameof(HasFeedback));
            }
        }

       /// <summary>
       /// Recomputed by the preview methods after each change. ImagePreviewsCount also counts the
       /// native preview once it has been placed in mImagePreviews.
       /// </summary>
       public int CustomPreviewsCount { get; private set; }
       public int ImagePreviewsCount { get { return mImagePreviews.Length; } }
       public FileDescription FileDescription { get; private set; }

       private FileFormatData mFileFormatData;
       /// <summary>
       /// Public and not transactional, so a change made here is never rolled back by
       /// RevertChanges.
       /// </summary>
       public FileFormatData FileFormatData
        {
            get { return mFileFormatData; }
            set
            {
                if (mFileFormatData == value)
                    return;

                OnPropertyChanging(nameof(FileFormatData));
                mFileFormatData = value;
                OnPropertyChanged(nameof(FileFormatData));
            }
        }

       private IImagePreview mMainImagePreview;
       /// <summary>
       /// The setter only skips the case where both the old and new values are null. Any other
       /// assignment raises PropertyChanged, even the same reference again, so callers compare
       /// references before assigning.
       /// </summary>
       public IImagePreview MainImagePreview
       {
           get { return mMainImagePreview; }
           private set
           {
               if (mMainImagePreview == null && value == null)
                   return;

               mMainImagePreview = value;

               OnPropertyChanged(nameof(MainImagePreview));
           }
       }
       /// <summary>
       /// Used as a flags value: bits are OR-ed in with the |= operator, while UpdatePreviewsState
       /// compares the whole value.
       /// </summary>
       public ItemPreviewsState PreviewsState { get; private set; }
       public NativePreviewState NativePreviewState { get; private set; }

       private NativeImagePreview mNativePreview;
       /// <summary>
       /// Stays null until LoadNativePreview receives a non-null preview.
       /// </summary>
       public INativeImagePreview NativePreview { get { return mNativePreview; } } 

       private ItemRating mItemRating;
       public ItemRating ItemRating
       {
           get { return mItemRating; }
           private set
           {
               if (mItemRating == value)
                   return;

               OnPropertyChanging(nameof(ItemRating));

               mItemRating = value;

               OnPropertyChanged(nameof(ItemRating));
           }
       }

       /// <summary>
       /// Hands out the current immutable list itself; later writes replace mTags, so a caller
       /// already enumerating keeps seeing its own snapshot.
       /// </summary>
       public IEnumerable<ITag> Tags { get { return mTags; } }
       public IEnumerable<IVersionDetails> Versions { get { return mVersions; } }
       public ExternalPropertiesCollection ExternalProperties { get; private set; }
       public IEnumerable<ICustomPropertyInstance> CustomProperties { get { return mCustomProperties; } }

       public event ImagePreviewsChangedEventHandler ImagePreviewsChanged;
       public event SingleValueArgsEventHandler<IEnumerable<ICustomPropertyInstance>> CustomPropertiesAdded;
       public event SingleValueArgsEventHandler<IEnumerable<ICustomPropertyInstance>> CustomPropertiesRemoved;

        /// <summary>
        /// Passes a null entity, so the item starts uncatalogued with ID -1.
        /// </summary>
        public BaseItem(FilePath filePath, FileDescription fileDescription, FileFormatData fileFormatData)
            : this(filePath, null, fileDescription, fileFormatData)
        { }

        /// <summary>
        /// Separate locks for tag, preview and version writes. Custom properties and catalogue
        /// fields are changed without a lock.
        /// </summary>
        readonly object mTagsWriteLock = new object();
        readonly object mPreviewsWriteLock = new object();
        readonly object mVersionsLock = new object();

        /// <summary>
        /// Each write replaces the whole ImmutableList, which lets readers enumerate without taking
        /// mTagsWriteLock.
        /// </summary>
        ImmutableList<Tag> mTags;
        /// <summary>
        /// Holds the custom previews plus, when loaded, the native preview. It is always swapped
        /// for a new array and never edited in place.
        /// </summary>
        IItemPreview[] mImagePreviews;
        ImmutableArray<IVersionDetails> mVersions = ImmutableArray<IVersionDetails>.Empty;
        ImmutableArray<ICustomPropertyInstance> mCustomProperties = ImmutableArray<ICustomPropertyInstance>.Empty;

        /// <summary>
        /// Sets the path with no notifications because nobody can be listening yet. With an entity
        /// the item is catalogued from its ID, Guid, description and rating; without one it gets ID
        /// -1 and an empty Guid.
        /// </summary>
        public BaseItem(FilePath filePath, ItemEntity item, FileDescription fileDescription, FileFormatData fileFormatData)
        {
            PreviewsState = ItemPreviewsState.NoPreviews;
            NativePreviewState = NativePreviewState.NotLoaded;

            mTags = ImmutableList<Tag>.Empty;
            mImagePreviews = new IItemPreview[0];
            FileDescription = fileDescription;
            mFileFormatData = fileFormatData;
            PreviewsState = ItemPreviewsState.NoPreviews;
            ExternalProperties = new ExternalPropertiesCollection();
            
            SetFilePathWithoutRaisingEvents(filePath);
            
            if (item != null)
                CatalogueCore(item.ID, item.GetGuid(), item.Description, item.Rating);
            else
            {
                ID = -1;
                Guid = Guid.Empty;
            }
        }

        /// <summary>
        /// Builds the new path in the current directory. When FileName.Equals reports the names
        /// equal, the path fields are still replaced, so any difference that comparison ignores is
        /// applied, but with no transaction entry or domain event. Any other name goes through
        /// ChangeFilePath.
        /// </summary>
        public void ChangeFileName(ITransaction transaction, FileName newFileName)
        {
            var newPath = FilePath.DirectoryPath.GetFilePath(newFileName);

            if(FileName.Equals(newFileName))
            {
                FilePath = newPath;
                FileName = newPath.FileName;
                Extension = newPath.FileName.Extension;

                OnPropertyChanged(nameof(FileName));
                OnPropertyChanged("Name");

                return;
            }

            ChangeFilePath(transaction, newPath);
        }

        /// <summary>
        /// Replaces the path, adds domain events and registers the full-path event as the undo
        /// entry; RevertChanges restores its OldItemPath. The message is sent through MessageBus at
        /// once, carrying the transaction, instead of waiting for the domain events.
        /// </summary>
        public void ChangeFilePath(ITransaction transaction, FilePath newPath)
        {
            var oldFilePath = FilePath;

            var oldExtension = Extension;
            var newExtension = newPath.FileExtension;

            //NOTES: The FileItemPath event is always raised because
            //directory path and file name could have
            //the same PATH but differ in case (hence, the path full path is actually different)
            SetFilePathCore(newPath);

            // The extension event is only added as a domain event. Undoing it relies on the
            // full-path entry, which restores the old extension together with the path.
            if (newExtension != oldExtension)
            {
                var extensionEvent = new ItemExtensionChanged(this, oldExtension);
                transaction.AddDomainEvent(extensionEvent);

                //NOTES: We don't register this, because we want to rollback
                //the original event explicitly
            }

            var fullPathEvent = new ItemFullPathChanged(this, oldFilePath);
            
            transaction.AddDomainEvent(fullPathEvent);
            // The event object itself is the undo record; RevertChanges recognises it by type and
            // reads OldItemPath.
            transaction.RegisterChange(this, fullPathEvent);

            MessageBus.SendMessage(new ItemFullPathChangedMessage(transaction, this, oldFilePath));
        }

        /// <summary>
        /// Equal ratings exit before anything is recorded. The transaction may be null, and then
        /// the change cannot be rolled back. Otherwise the old rating is registered and then
        /// replaced.
        /// </summary>
        public void ChangeRating(ITransaction transaction, ItemRating rating)
        {
            if (mItemRating == rating)
                return;

            if(transaction != null)
                transaction.RegisterPropertyChange(this, nameof(ItemRating), ItemRating);
            
            this.ItemRating = rating;
        }

        /// <summary>
        /// The early return means IsStarred is false here, so false is the value registered for
        /// rollback. These methods need a non-null transaction.
        /// </summary>
        public void Star(ITransaction transaction)
        {
            if (IsStarred)
                return;
            
            transaction.RegisterPropertyChange(this, nameof(IsStarred), false);
            IsStarred = true;
        }

        public void Unstar(ITransaction transaction)
        {
            if (!IsStarred)
                return;

            transaction.RegisterPropertyChange(this, nameof(IsStarred), true);
            IsStarred = false;
        }

        /// <summary>
        /// The domain event is added before the flag flips, and the registered prior value is false
        /// because of the early return.
        /// </summary>
        public void Hide(ITransaction transaction)
        {
            if (IsHidden)
                return;

            transaction.RegisterPropertyChange(this, nameof(IsHidden), false);
            transaction.AddDomainEvent(new ItemIsHiddenChanged(this));
            IsHidden = true;
        }

        public void Unhide(ITransaction transaction)
        {
            if (!IsHidden)
                return;

            transaction.RegisterPropertyChange(this, nameof(IsHidden), true);
            transaction.AddDomainEvent(new ItemIsHiddenChanged(this));
            IsHidden = false;
        }

        /// <summary>
        /// The old description is registered even when the new text is the same; the setter then
        /// raises nothing. A null transaction skips the undo entry.
        /// </summary>
        public void ChangeDescription(ITransaction transaction, string description)
        {
            if(transaction != null)
                transaction.RegisterPropertyChange(this, nameof(Description), Description);
            
            Description = description;
        }

        /// <summary>
        /// Used outside a transaction. When the ID already matches, only the description is
        /// refreshed and the rating is kept. Otherwise the item is catalogued and
        /// ItemIsCataloguedChanged is published on the message bus right away.
        /// </summary>
        public void LoadCataloguedData(long id, Guid guid, string description, ItemRating itemRating)
        {
            if (ID == id)
            {
                Description = description;
                return;
            }

            CatalogueCore(id, guid, description, itemRating);

            MessageBus.PublishEvent(new ItemIsCataloguedChanged(this, id, true));
        }

        /// <summary>
        /// Fills the description only when it is null or empty and the rating only when it is None,
        /// both with undo entries. HasFeedback is copied without one. It then returns one
        /// TagItemsResult for each tag that had to be added.
        /// </summary>
        public IEnumerable<TagItemsResult> MergeCataloguedDataWith(ITransaction tx, BaseItem item)
        {
            if(String.IsNullOrEmpty(Description))
                ChangeDescription(tx, item.Description);

            if(ItemRating == ItemRating.None)
                ChangeRating(tx, item.ItemRating);
            
            HasFeedback = item.HasFeedback;

            return TransferTagsFrom(tx, item);
        }

        /// <summary>
        /// Does nothing when the source is not catalogued. Uncatalogue runs first so the current
        /// state is recorded for rollback, then the source's catalogue data, tags, custom previews
        /// and versions are copied. Tags are added with AddTag and leave no transaction entry.
        /// </summary>
        public void TransferCataloguedDataFrom(ITransaction transaction, BaseItem other)
        {
            if (!other.IsCatalogued)
                return;

            Uncatalogue(transaction);
            Catalogue(transaction, other.ID, other.Guid,
                      other.Description, other.ItemRating);

            HasFeedback = other.HasFeedback;

            foreach (var tag in other.GetTags())
                AddTag((Tag)tag);

            var previews = other.GetImagePreviews().OfType<CustomImagePreview>().ToArray();

            if (previews.Any())
            {
                // This takes only the exact HasCustomPreviews value. In that case the existing
                // custom previews are dropped and the new ones are added with a transaction entry;
                // any other state loads them without one and then sets the state.
                if (PreviewsState == ItemPreviewsState.HasCustomPreviews)
                {
                    ClearCustomPreviews();
                    AddCustomPreviewsCore(transaction, previews);
                }
                else
                {
                    LoadCustomPreviews(previews);
                    PreviewsState = ItemPreviewsState.HasCustomPreviews;
                }
            }

            if (other.HasVersions())
            {
                // The same array is passed as the new full set and as the versions named in the
                // ItemVerionsAdded event.
                SetVersions(transaction, other.mVersions, other.mVersions);
            }
        }
        
        /// <summary>
        /// When the ID already matches, only the description is overwritten, with no undo entry or
        /// event. Otherwise an entry with Uncatalogue = true is registered, so rollback returns the
        /// item to uncatalogued, and then the catalogue data is applied.
        /// </summary>
        public void Catalogue(ITransaction transaction, long id, Guid guid, string description, ItemRating itemRating)
        {
            if (ID == id)
            {
                Description = description;
                return;
            }

            transaction.RegisterChange(this, new CataloguedChange { Uncatalogue = true });
               
            CatalogueCore(id, guid, description, itemRating);

            transaction.AddDomainEvent(new ItemIsCataloguedChanged(this, id, true));
        }

        /// <summary>
        /// Snapshots everything UncatalogueCore throws away (ID, Guid, description, feedback,
        /// custom previews, tags, rating, versions) into one CataloguedChange. RevertChanges
        /// rebuilds the item from it.
        /// </summary>
        public void Uncatalogue(ITransaction transaction)
        {
            if (!IsCatalogued)
                return;

            var oldID = ID;

            transaction.RegisterChange(this, new CataloguedChange
            {

                ID = ID,
                Guid = Guid,
                Description = Description,
                HasFeedback = HasFeedback,
                Previews = mImagePreviews.OfType<CustomImagePreview>().ToArray(),
                Tags = GetTags().Cast<Tag>().ToArray(),
                ItemRating = ItemRating,
                Versions = mVersions
            });

            UncatalogueCore();

            // UncatalogueCore has already emptied the description, so the recorded previous value
            // is empty. Rollback replays this entry first, because it runs newest first, and the
            // CataloguedChange then restores the real text.
            ChangeDescription(transaction, String.Empty);
            transaction.AddDomainEvent(new ItemIsCataloguedChanged(this, oldID, false));
        }

        /// <summary>
        /// Returns the live immutable list, so it is a stable snapshot of the tags at the time of
        /// the call.
        /// </summary>
        public IEnumerable<ITag> GetTags()
        {
            return mTags;
        }

        public IEnumerable<IItemPreview> GetPreviews()
        {
            return mImagePreviews;
        }

        public IEnumerable<IImagePreview> GetImagePreviews()
        {
            return mImagePreviews;
        }

        public IEnumerable<IVersionDetails> GetVersions()
        {
            return mVersions;
        }

        /// <summary>
        /// Uses the list's default equality for Tag.
        /// </summary>
        public bool ContainsTag(Tag tag)
        {
            return mTags.Contains(tag);
        }

        /// <summary>
        /// Adds the tag to this side only and never touches the tag's own item set. A duplicate
        /// returns before any notification. HasTags notifications fire only when the item goes from
        /// no tags to some tags.
        /// </summary>
        public void LoadTag(Tag tag)
        {
            lock (mTagsWriteLock)
            {
                if (mTags.Contains(tag))
                    return;

                OnPropertyChanging(nameof(Tags));

                var hasInitiallyTags = HasTags;

                if (!hasInitiallyTags)
                    OnPropertyChanging(nameof(HasTags));

                mTags = mTags.Add(tag);
                HasTags = true;

                OnPropertyChanged(nameof(Tags));

                if (!hasInitiallyTags)
                    OnPropertyChanged(nameof(HasTags));
            }
        }

        /// <summary>
        /// Like LoadTag, but also links the tag back to this item.
        /// </summary>
        public void AddTag(Tag tag)
        {
            lock(mTagsWriteLock)
            {
                if (mTags.Contains(tag))
                    return;

                OnPropertyChanging(nameof(Tags));

                var hasInitiallyTags = HasTags;

                if (!hasInitiallyTags )
                    OnPropertyChanging(nameof(HasTags));

                mTags = mTags.Add(tag);
                HasTags = true;

                // Links back only when the tag does not already list this item, so neither side
                // ends up holding it twice.
                if(!tag.TaggedItems.Contains(this))
                    tag.LoadItem(this);

                OnPropertyChanged(nameof(Tags));

                if (!hasInitiallyTags)
                    OnPropertyChanged(nameof(HasTags));
            }
        }

        /// <summary>
        /// willHaveNoTags is worked out before removal: a count of 1 going to 0 flips HasTags, so
        /// only then are its notifications raised. The tag is also told to drop this item.
        /// </summary>
        public void RemoveTag(Tag tag)
        {
            lock(mTagsWriteLock)
            {
                if (!mTags.Contains(tag))
                    return;

                var willHaveNoTags = mTags.Count == 1;

                OnPropertyChanging(nameof(Tags));

                if(willHaveNoTags)
                    OnPropertyChanging(nameof(HasTags));

                mTags = mTags.Remove(tag);
                HasTags = mTags.Any();

                tag.RemoveItem(this);

                OnPropertyChanged(nameof(Tags));

                if(willHaveNoTags)
                    OnPropertyChanged(nameof(HasTags));
            }
        }

        /// <summary>
        /// Returns an empty sequence when the source has no tags. Tags already present here are
        /// skipped, and every other one tags this item through Tag.TagItem within the transaction.
        /// Each ITag is cast to Tag.
        /// </summary>
        public IEnumerable<TagItemsResult> TransferTagsFrom(ITransaction tx, BaseItem item)
        {
            if (!item.HasTags)
                return Enumerable.Empty<TagItemsResult>();
            
            var tagResults = new List<TagItemsResult>();

            foreach (var tag in item.GetTags())
            {
                if (ContainsTag((Tag)tag))
                    continue;

                var result = ((Tag)tag).TagItem(tx, this);

                tagResults.Add(result);
            }

            return tagResults;
        }
        
        /// <summary>
        /// Replaces all versions with no transaction, sorted by version number.
        /// </summary>
        public void LoadVersions(IEnumerable<IVersionDetails> versions)
        {
            SetVersions(null, versions);
        }

        public void AddVersion(ITransaction transaction, IVersionDetails versions)
        {
            AddVersions(transaction, new[] { versions });
        }
        
        /// <summary>
        /// Appends to the current versions and lets SetVersions sort them. For example, current [1,
        /// 3] plus [2] gives [1, 2, 3], while the event lists only [2].
        /// </summary>
        public void AddVersions(ITransaction transaction, IEnumerable<IVersionDetails> versions)
        {
            SetVersions(transaction, mVersions.AddRange(versions), versions);
        }

        /// <summary>
        /// Finds the first version with that number and changes its statuses in place, so the
        /// version must be a VersionDetails. An unknown number does nothing.
        /// </summary>
        public void UpdateVersionStatuses(ITransaction transaction, int versionNumber, Status status)
        {
            var version = mVersions.FirstOrDefault(v => v.VersionNumber == versionNumber);

            if (version != null)
            {
                OnPropertyChanging("VersionStatuses");
                ((VersionDetails)version).UpdateStatuses(status);
                OnPropertyChanged("VersionStatuses");

                transaction.AddDomainEvent(new ItemVersionStatusesChanged(this, version, status));
            }
        }

        /// <summary>
        /// The notifications fire whenever the version exists. The domain event is added only when
        /// a status for that workflow was actually removed.
        /// </summary>
        public void RemoveVersionStatusForWorkflow(ITransaction transaction, int versionNumber, string workflowName)
        {
            var version = mVersions.FirstOrDefault(v => v.VersionNumber == versionNumber);

            if (version != null)
            {
                OnPropertyChanging("VersionStatuses");
                var removedStatus = ((VersionDetails)version).RemoveStatusForWorkflow(workflowName);
                OnPropertyChanged("VersionStatuses");

                if(removedStatus != null)
                    transaction.AddDomainEvent(new ItemVersionStatusRemoved(this, version, removedStatus));
            }
        }

        /// <summary>
        /// An empty set makes SetVersions add ItemVersionsRemoved instead of an added event.
        /// </summary>
        public void RemoveAllVersions(ITransaction transaction)
        {
            SetVersions(transaction, ImmutableArray<IVersionDetails>.Empty, null);
        }

        /// <summary>
        /// Unlike LoadTag there is no duplicate check and no back-link.
        /// </summary>
        internal void LoadNewlyConstructedTag(Tag tag)
        {
            lock (mTagsWriteLock)
            {
                OnPropertyChanging(nameof(Tags));

                var hasInitiallyTags = HasTags;

                if (!hasInitiallyTags)
                    OnPropertyChanging(nameof(HasTags));

                mTags = mTags.Add(tag);
                HasTags = true;

                OnPropertyChanged(nameof(Tags));

                if (!hasInitiallyTags)
                    OnPropertyChanged(nameof(HasTags));
            }
        }

        /// <summary>
        /// Changes the state under the preview lock and raises no notification.
        /// </summary>
        public void NativePreviewRequiresInitialization()
        {
            lock (mPreviewsWriteLock)
                NativePreviewState = NativePreviewState.RequiresInitialization;
        }

        /// <summary>
        /// Once a native preview is stored, later calls return at once. A null argument leaves the
        /// field null, so a later call may still load one. Either way HasNativePreview is OR-ed
        /// into PreviewsState.
        /// </summary>
        public void LoadNativePreview(NativeImagePreview nativePreview)
        {
            lock (mPreviewsWriteLock)
            {
                if (mNativePreview != null)
                    return;

                // A null result is remembered as NotAvailable, so callers can tell "no native
                // preview" apart from "never loaded".
                if (nativePreview == null)
                {
                    mNativePreview = null;
                    NativePreviewState = NativePreviewState.NotAvailable;
                    UpdatePreviewsState();
                }
                else
                {
                    mNativePreview = nativePreview;
                    mNativePreview.PropertyChanged += OnImagePreviewPropertyChangedEventHandler;
                    NativePreviewState = NativePreviewState.Initialized;
                    // Adding through the shared helper subscribes the preview, places it after the
                    // custom previews, reselects the main preview and raises ImagePreviewsChanged.
                    AddImagePreviewsNonLocking(new[] { nativePreview });
                }
                
                PreviewsState |= ItemPreviewsState.HasNativePreview;
            }
        }
       
        /// <summary>
        /// An empty set marks the previews as validated and falls back to the native preview as the
        /// main one. Otherwise the array is rebuilt from these previews. previews is enumerated
        /// several times, so a lazy sequence is evaluated again each time.
        /// </summary>
        public void LoadCustomPreviews(IEnumerable<CustomImagePreview> previews)
        {
            lock (mPreviewsWriteLock)
            {
                if(!previews.Any())
                {
                    PreviewsState |= ItemPreviewsState.IsValidated;
                    MainImagePreview = mNativePreview;
                    
                    UpdatePreviewsState();
                    
                    return;
                }

                // The native preview is kept last, after the custom previews.
                if (mNativePreview != null)
                    mImagePreviews = previews.Cast<IItemPreview>().Concat(new[] { mNativePreview }).ToArray();
                else
                    mImagePreviews = previews.ToArray();
                
                // The native preview gets an index one above the highest custom index; custom
                // indexes 0, 1 and 2 give it 3.
                UpdateNativePreviewIndex();

                foreach (var preview in previews)
                    preview.PropertyChanged += OnImagePreviewPropertyChangedEventHandler;

                PreviewsState |= ItemPreviewsState.IsValidated;

                //NOTES: Give the opportunity to recalculate the main image preview if needed
                UpdateMainImagePreview();
                UpdatePreviewsState();

                CustomPreviewsCount = previews.Count();

                RaiseImagePreviewsChanged(ImagePreviewsChangeAction.Add, previews.ToArray());

                OnPropertyChanged(nameof(ImagePreviewsCount));
                OnPropertyChanged(nameof(CustomPreviewsCount));
                OnPropertyChanged(nameof(MainImagePreview));
            }
        }

        /// <summary>
        /// An empty set returns before any event or undo entry is made.
        /// </summary>
        public void AddNewCustomPreviews(ITransaction transaction, IEnumerable<CustomImagePreview> previews)
        {
            if (!previews.Any())
                return;

            AddCustomPreviewsCore(transaction, previews);
        }

        public void RemoveCustomPreviews(ITransaction transaction, IEnumerable<CustomImagePreview> previews)
        {
            RemoveCustomPreviewsCore(transaction, previews);
        }

        /// <summary>
        /// The manipulator compares the current previews with the wanted set. Removals run before
        /// additions, each with its own entries. A reordering only adds a domain event here.
        /// </summary>
        public void SynchronizeCustomPreviews(ITransaction transaction, IEnumerable<CustomImagePreview> previews)
        {
            var sequenceManipulator = new ItemPreviewsSequenceManipulator(mImagePreviews);
            var result = sequenceManipulator.SynchronizeWith(transaction, previews);

            if (result.RemovedPreviews.Any())
                RemoveCustomPreviewsCore(transaction, result.RemovedPreviews);

            if (result.NewPreviews.Any())
                AddCustomPreviewsCore(transaction, result.NewPreviews);

            if (result.ReorderedPreviews.Any())
                transaction.AddDomainEvent(new ItemPreviewsOrderingChanged(this, result.ReorderedPreviews));
        }
        
        /// <summary>
        /// Although named Load, this adds a domain event. The instances are appended without a
        /// duplicate check and without an undo entry.
        /// </summary>
        public void LoadCustomProperties(ITransaction transaction, IEnumerable<ICustomPropertyInstance> propertyInstances)
        {
            transaction.AddDomainEvent(new CustomPropertyInstancesAddedToItem(this, propertyInstances));
            
            OnPropertyChanging(nameof(CustomProperties));
            
            mCustomProperties = mCustomProperties.AddRange(propertyInstances);

            RaiseCustomPropertiesAdded(propertyInstances);
            
            OnPropertyChanged(nameof(CustomProperties));
        }

        public void AddCustomProperty(ITransaction transaction, ICustomPropertyInstance propertyInstance)
        {
            transaction.AddDomainEvent(new CustomPropertyInstancesAddedToItem(this, propertyInstance));

            OnPropertyChanging(nameof(CustomProperties));

            mCustomProperties = mCustomProperties.Add(propertyInstance);
            
            RaiseCustomPropertyAdded(propertyInstance);
            
            OnPropertyChanged(nameof(CustomProperties));
        }

        /// <summary>
        /// Passes the current immutable array, which stays unchanged while RemoveCustomProperties
        /// builds its replacement.
        /// </summary>
        public void RemoveAllCustomProperties(ITransaction transaction)
        {
            RemoveCustomProperties(transaction, CustomProperties);
        }

        /// <summary>
        /// ImmutableArray.Remove drops the first equal instance; an absent one leaves the array
        /// unchanged, but the event and notifications are still raised.
        /// </summary>
        public void RemoveCustomProperty(ITransaction transaction, ICustomPropertyInstance propertyInstance)
        {
            transaction.AddDomainEvent(new CustomPropertyInstancesRemovedFromItem(this, propertyInstance));

            OnPropertyChanging(nameof(CustomProperties));
            
            mCustomProperties = mCustomProperties.Remove(propertyInstance);

            RaiseCustomPropertyRemoved(propertyInstance);
            
            OnPropertyChanged(nameof(CustomProperties));
        }

        /// <summary>
        /// RemoveRange drops every instance that is present; missing ones are ignored.
        /// </summary>
        public void RemoveCustomProperties(ITransaction transaction, IEnumerable<ICustomPropertyInstance> propertyInstances)
        {
            transaction.AddDomainEvent(new CustomPropertyInstancesRemovedFromItem(this, propertyInstances));

            OnPropertyChanging(nameof(CustomProperties));
            
            mCustomProperties = mCustomProperties.RemoveRange(propertyInstances);
            
            RaiseCustomPropertiesRemoved(propertyInstances);
            
            OnPropertyChanged(nameof(CustomProperties));
        }

        /// <summary>
        /// Walks the recorded entries newest first, so each undo sees the state its change
        /// produced. Entry types it does not recognise are skipped.
        /// </summary>
        void ITransactionalObject.RevertChanges(IReadOnlyList<Object> changes)
        {
            for (int i = changes.Count-1; i >= 0; i--)
            {
                var change = changes[i];

                if (change is ItemFullPathChanged)
                {
                    // Goes through SetFilePathCore, so the native preview, the file description
                    // and all path notifications follow the restored path.
                    SetFilePathCore(((ItemFullPathChanged) change).OldItemPath);
                }
                else if (change is CataloguedChange)
                {
                    var cataloged = (CataloguedChange) change;
                    
                    // Uncatalogue = true comes from Catalogue, so undoing it uncatalogues. Any
                    // other entry is the snapshot from Uncatalogue and is replayed with null
                    // transactions, so rollback records nothing new.
                    if (cataloged.Uncatalogue)
                        UncatalogueCore();
                    else
                    {
                        CatalogueCore(cataloged.ID, cataloged.Guid, cataloged.Description, cataloged.ItemRating);
                        
                        HasFeedback = cataloged.HasFeedback;
                        
                        if (cataloged.Previews.Any())
                            AddCustomPreviewsCore(null, cataloged.Previews);

                        if (cataloged.Tags.Any())
                            foreach (var tag in cataloged.Tags)
                                tag.LoadItem(this);

                        if (cataloged.Versions.Any())
                            SetVersions(null, cataloged.Versions, cataloged.Versions);
                    }
                }
                else if (change is PropertyChange)
                {
                    // Apply restores the recorded value, and the notifications around it use the
                    // recorded property name.
                    var propChange = (PropertyChange)change;
                    
                    OnPropertyChanging(propChange.PropertyName);
                    propChange.Apply();
                    OnPropertyChanged(propChange.PropertyName);
                }
                else if (change is EntityChangeData)
                {
                    // Each entry is undone by its inverse: removed previews are added back, added
                    // ones are removed, and VersionsChanged puts back the array captured before
                    // the change.
                    var d = (EntityChangeData) change;
                    
                    if (d.ID == ChangeIDs.PreviewsRemoved)
                        AddCustomPreviewsCore(null, (d.Value as IEnumerable<CustomImagePreview>));
                    
                    else if (d.ID == ChangeIDs.PreviewsAdded)
                        RemoveCustomPreviewsCore(null, (d.Value as IEnumerable<CustomImagePreview>));
                    
                    else if(d.ID == ChangeIDs.VersionsChanged)
                        SetVersions(null, (IEnumerable<IVersionDetails>)d.Value);
                }
            }
        }

        /// <summary>
        /// Callers must already hold mPreviewsWriteLock. The count notifications fire only when the
        /// array actually grew.
        /// </summary>
        private void AddImagePreviewsNonLocking(IEnumerable<IItemPreview> previews)
        {
            var orgPreviews = mImagePreviews;
            var newPreviews = mImagePreviews.Concat(previews).ToArray();

            mImagePreviews = newPreviews;

            foreach (var preview in previews)
                preview.PropertyChanged += OnImagePreviewPropertyChangedEventHandler;
            
            UpdatePreviewsState();
            // The native index is updated before the main preview is chosen, so that choice sees
            // the native preview's new index.
            UpdateNativePreviewIndex();
            UpdateMainImagePreview();

            CustomPreviewsCount = mImagePreviews.OfType<CustomImagePreview>().Count();

            RaiseImagePreviewsChanged(ImagePreviewsChangeAction.Add, previews.ToArray());

            if (orgPreviews.Length != newPreviews.Length)
            {
                OnPropertyChanged(nameof(ImagePreviewsCount));
                OnPropertyChanged(nameof(CustomPreviewsCount));
            }
        }

        /// <summary>
        /// A null transaction comes from loading and rollback, and adds the previews with no event
        /// or undo entry.
        /// </summary>
        private void AddCustomPreviewsCore(ITransaction transaction, IEnumerable<CustomImagePreview> previews)
        {
            lock (mPreviewsWriteLock)
            {
                if (transaction != null)
                {
                    transaction.AddDomainEvent(new CustomPreviewsAdded(this, previews));

                    var changeData = new EntityChangeData(ChangeIDs.PreviewsAdded, previews);
                    transaction.RegisterChange(this, changeData);
                }

                AddImagePreviewsNonLocking(previews);
            }
        }

        /// <summary>
        /// Returns before anything is recorded when none of the given previews are present. The
        /// event and the undo entry carry the previews as passed in.
        /// </summary>
        private void RemoveCustomPreviewsCore(ITransaction transaction, IEnumerable<CustomImagePreview> previews)
        {
            lock (mPreviewsWriteLock)
            {
                var orgPreviews  = new List<IItemPreview>(mImagePreviews);
                var removedCount = orgPreviews.RemoveRange(previews);

                if(removedCount == 0)
                    return;

                if (transaction != null)
                {
                    transaction.AddDomainEvent(new CustomPreviewsRemoved(this, previews));

                    var changeData = new EntityChangeData(ChangeIDs.PreviewsRemoved, previews);
                    transaction.RegisterChange(this, changeData);
                }

                mImagePreviews = orgPreviews.ToArray();

                foreach (var preview in previews)
                    preview.PropertyChanged -= OnImagePreviewPropertyChangedEventHandler;
                
                UpdatePreviewsState();
                UpdateNativePreviewIndex();
                UpdateMainImagePreview();

                CustomPreviewsCount = mImagePreviews.OfType<CustomImagePreview>().Count();

                RaiseImagePreviewsChanged(ImagePreviewsChangeAction.Remove, previews.ToArray());

                OnPropertyChanged(nameof(ImagePreviewsCount));
                OnPropertyChanged(nameof(CustomPreviewsCount));
            }
        }

        /// <summary>
        /// Moves only between ValidatedNoPreviews and HasCustomPreviews, depending on whether the
        /// array is empty. Any other value, including one with extra flags, is left as it is. For
        /// example, ValidatedNoPreviews with one preview becomes HasCustomPreviews.
        /// </summary>
        private void UpdatePreviewsState()
        {
            if (PreviewsState == ItemPreviewsState.ValidatedNoPreviews)
            {
                if (mImagePreviews.Length > 0)
                    PreviewsState = ItemPreviewsState.HasCustomPreviews;
            }
            else if (mImagePreviews.Length == 0 && PreviewsState == ItemPreviewsState.HasCustomPreviews)
                PreviewsState = ItemPreviewsState.ValidatedNoPreviews;
        }

        /// <summary>
        /// Picks the first preview with Index 0, or else the lowest index, where the earlier
        /// preview wins a tie. Indexes [2, 1, 3] pick the preview with index 1, and an empty array
        /// gives null.
        /// </summary>
        private void UpdateMainImagePreview()
        {
            IImagePreview preview = null;

            foreach (var p in mImagePreviews)
            {
                if (p.Index == 0)
                {
                    preview = p;
                    break;
                }
                else if (preview == null || p.Index < preview.Index)
                    preview = p;
            }

            // Comparing references first avoids the notification that the setter would raise for
            // an unchanged value.
            if(!ReferenceEquals(preview, MainImagePreview))
                MainImagePreview = preview;
        }

        /// <summary>
        /// A native preview alone gets index 0; otherwise it gets the highest custom index plus
        /// one.
        /// </summary>
        private void UpdateNativePreviewIndex()
        {
            if (mNativePreview != null)
            {
                if (mImagePreviews.Length == 1)
                    mNativePreview.ChangeIndex(0);
                else
                    mNativePreview.ChangeIndex(mImagePreviews.OfType<CustomImagePreview>().Max(p => p.Index) + 1);
            }
        }

        /// <summary>
        /// Keeps the native preview, if any, as the only entry and as the main preview, and
        /// unsubscribes and reports the removed ones. No transaction entry is made.
        /// </summary>
        private void ClearCustomPreviews()
        {
            IImagePreview[] previews;

            lock (mPreviewsWriteLock)
            {
                if (NativePreview != null)
                {
                    previews = mImagePreviews.OfType<CustomImagePreview>().ToArray();
                    mImagePreviews = new IItemPreview[] { NativePreview };
                }
                else
                {
                    previews = mImagePreviews;
                    mImagePreviews = new IItemPreview[0];
                }

                MainImagePreview = NativePreview;
                CustomPreviewsCount = 0;

                foreach (var p in previews)
                    p.PropertyChanged -= OnImagePreviewPropertyChangedEventHandler;

                RaiseImagePreviewsChanged(ImagePreviewsChangeAction.Remove, previews);

                UpdateNativePreviewIndex();

                OnPropertyChanged(nameof(ImagePreviewsCount));
                OnPropertyChanged(nameof(CustomPreviewsCount));
            }
        }

        /// <summary>
        /// With a transaction, the old array is registered so rollback can restore it, and the
        /// event depends on whether the new set is empty. newVersions supplies only the event's
        /// list. The stored array is always sorted by VersionNumber.
        /// </summary>
        private void SetVersions(ITransaction transaction, IEnumerable<IVersionDetails> versions, IEnumerable<IVersionDetails> newVersions = null)
        {
            lock (mVersionsLock)
            {
                if (transaction != null)
                {
                    transaction.RegisterChange(this, new EntityChangeData(ChangeIDs.VersionsChanged, mVersions));

                    if (versions.Any())
                        transaction.AddDomainEvent(new ItemVerionsAdded(this, newVersions));
                    else
                        transaction.AddDomainEvent(new ItemVersionsRemoved(this));
                }

                OnPropertyChanging(nameof(Versions));

                mVersions = versions.OrderBy(r => r.VersionNumber)
                                    .ToImmutableArray();

                OnPropertyChanged(nameof(Versions));
            }
        }

        /// <summary>
        /// Description and ItemRating go through their setters, so each raises its own
        /// notifications inside the IsCatalogued pair.
        /// </summary>
        private void CatalogueCore(long id, Guid guid, string description, ItemRating itemRating)
        {
            OnPropertyChanging(nameof(IsCatalogued));

            ID = id;
            Guid = guid;

            Description = description;
            ItemRating = itemRating;

            OnPropertyChanged(nameof(IsCatalogued));
        }

        /// <summary>
        /// Raises Changing for every affected property, then writes description and feedback
        /// straight to their fields, unlinks each tag, removes custom previews with no transaction,
        /// and raises Changed. Versions and HasTags notifications fire only if they actually
        /// change.
        /// </summary>
        private void UncatalogueCore()
        {
            OnPropertyChanging(nameof(IsCatalogued));
            OnPropertyChanging("WrappedItem");
            OnPropertyChanging(nameof(Tags));
            OnPropertyChanging(nameof(Description));
            OnPropertyChanging(nameof(HasFeedback));

            var hasVersions = this.HasVersions();

            if (hasVersions)
                OnPropertyChanging(nameof(Versions));

            var hasInitiallyTags = HasTags;

            if (hasInitiallyTags)
                OnPropertyChanging(nameof(HasTags));

            ID = 0;
            Guid = Guid.Empty;
            mDescription = String.Empty;

            mVersions = ImmutableArray<IVersionDetails>.Empty;

            mHasFeedback = false;

            foreach (var tag in mTags)
                tag.RemoveItem(this);

            mTags = ImmutableList<Tag>.Empty;

            HasTags = false;

            var previews = mImagePreviews.OfType<CustomImagePreview>().ToArray();

            if (previews.Any())
                RemoveCustomPreviewsCore(null, previews);

            ItemRating = ItemRating.None;

            OnPropertyChanged(nameof(IsCatalogued));
            OnPropertyChanged("WrappedItem");
            OnPropertyChanged(nameof(Tags));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(HasFeedback));

            if (hasVersions)
                OnPropertyChanged(nameof(Versions));

            if (hasInitiallyTags)
                OnPropertyChanged(nameof(HasTags));
        }

        private void SetFilePathCore(FilePath filePath)
        {
            // The FullPath strings are compared exactly, so a path that differs only in letter
            // case still counts as a change.
            if (String.Equals(FilePath.FullPath, filePath.FullPath))
                return;

            OnPropertyChanging(nameof(FilePath));
            OnPropertyChanging("Name");
            OnPropertyChanging(nameof(FileName));
            OnPropertyChanging(nameof(Extension));

            // The native preview and the file description get the new path before the item's own
            // fields do.
            if (mNativePreview != null)
                mNativePreview.FilePath = filePath;

            //NOTES: Make sure this happens after the native preview file path is set
            FileDescription.FilePath = filePath;

            SetFilePathWithoutRaisingEvents(filePath);

            OnPropertyChanged(nameof(FilePath));
            OnPropertyChanged("Name");
            OnPropertyChanged(nameof(FileName));
            OnPropertyChanged(nameof(Extension));
        }

        /// <summary>
        /// DirectoryPath is read from the newly assigned FilePath.
        /// </summary>
        private void SetFilePathWithoutRaisingEvents(FilePath filePath)
        {
            FilePath = filePath;
            FileName = filePath.FileName;
            Extension = filePath.FileExtension;
            DirectoryPath = FilePath.DirectoryPath;
        }

        private void RaiseImagePreviewsChanged(ImagePreviewsChangeAction action, ICollection<IImagePreview> previews)
        {
            ImagePreviewsChanged?.Invoke(this, new ImagePreviewsChangedEventArgs(action, previews));
        }

        private void RaiseCustomPropertiesAdded(IEnumerable<ICustomPropertyInstance> propertyInstances)
        {
            CustomPropertiesAdded?.Invoke(this, new SingleValueEventArgs<IEnumerable<ICustomPropertyInstance>>(propertyInstances));
        }

        private void RaiseCustomPropertiesRemoved(IEnumerable<ICustomPropertyInstance> propertyInstances)
        {
            CustomPropertiesRemoved?.Invoke(this, new SingleValueEventArgs<IEnumerable<ICustomPropertyInstance>>(propertyInstances));
        }

        private void RaiseCustomPropertyAdded(ICustomPropertyInstance propertyInstance)
        {
            RaiseCustomPropertiesAdded(new[] { propertyInstance });
        }

        private void RaiseCustomPropertyRemoved(ICustomPropertyInstance propertyInstance)
        {
            RaiseCustomPropertiesRemoved(new[] { propertyInstance });
        }

        /// <summary>
        /// Only Index changes matter here. A preview that moves to index 0 becomes the main
        /// preview; a preview leaving 0 does not trigger a new choice in this handler.
        /// </summary>
        private void OnImagePreviewPropertyChangedEventHandler(Object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Index")
            {
                var p = (IImagePreview)sender;

                //NOTES: If another preview is set with index 0, then the
                //UpdateMainImagePreview() method will be called anyway
                if (p.Index == 0 && !ReferenceEquals(p, MainImagePreview))
                    MainImagePreview = p;
            }
        }

        /// <summary>
        /// A null argument, or an IBaseItem that is not a BaseItem, is never equal. Otherwise the
        /// same FilePath decides.
        /// </summary>
        public bool Equals(IBaseItem other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            var item = other as BaseItem;

            if (item == null)
                return false;

            return EqualsCore(item);
        }

        public bool Equals(BaseItem other)
        {
            if (other == null)
                return false;

            return ReferenceEquals(this, other) ? 
                       true : EqualsCore(other);
        }

        private bool EqualsCore(BaseItem other)
        {
            return FilePath == other.FilePath;
        }

        public override string ToString()
        {
            return string.Format("BaseItem - IsCatalogued:{0} Name: {1}, FullPath: {2}", IsCatalogued, FileName.NameWithoutExtension, FilePath);
        }

        /// <summary>
        /// The keys that RevertChanges uses to tell EntityChangeData entries apart.
        /// </summary>
        static class ChangeIDs
        {
            public static string PreviewsAdded = "PreviewsAdded";
            public static string PreviewsRemoved = "PreviewsRemoved";
            public static string VersionsChanged = "VersionsChanged";
        }

        /// <summary>
        /// Either a marker (Uncatalogue = true) or a full snapshot taken just before uncataloguing.
        /// </summary>
        class CataloguedChange
        {
            public long ID;
            public Guid Guid;
            public string Description;
            public bool Uncatalogue;
            public bool HasFeedback;
            public IEnumerable<CustomImagePreview> Previews;
            public IEnumerable<Tag> Tags;
            public ItemRating ItemRating;
            public ImmutableArray<IVersionDetails> Versions;
        }
   }
}
