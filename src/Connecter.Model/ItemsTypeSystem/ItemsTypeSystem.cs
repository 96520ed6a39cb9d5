/*
 * Registers one shared item-type registry through MEF and builds its fixed set of item types when
 * it is constructed. It then loads saved settings in a set order: extension seeding and updating,
 * custom extensions, active extensions, disabled types, and finally the cached global file-types
 * string. If any step throws, the error is logged and the steps after it are skipped. The public
 * setters save their changes through the settings provider and raise the matching events. The
 * global list holds the extensions of active types that also appear in ActiveExtensions, each
 * written as "*ext;".
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using sybelio;
using sybelio.Diagnostics;
using Connecter.IO;

namespace Connecter.Model.ItemsTypeSystem
{
    /// <summary>
    /// Because the creation policy is shared, a container hands every importer the same instance,
    /// so all of them see the same state and events.
    /// </summary>
    [Export(typeof(IItemTypeSystem)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsTypeSystem : IItemTypeSystem
    {
        private const string ComponentName = "ItemTypeSystem";

        #region Fields

        private readonly ImmutableArray<ItemType> mItemTypes;
        private readonly IComponentSettingsProvider mSettingsProvider;
        /// <summary>
        /// During construction this field is written directly so that no change event fires. After
        /// that it changes only through the property setter.
        /// </summary>
        private string mGlobalFileTypesList;

        #endregion

        #region Properties

        public string GlobalFileTypesList
        {
            get { return mGlobalFileTypesList; }
            private set 
            {
                // When the new string equals the current one, the method returns early so that
                // subscribers are not told about a change that did not happen.
                if (string.Equals(mGlobalFileTypesList, value))
                {
                    return;
                }
                
                mGlobalFileTypesList = value;
                RaiseGlobalFileTypesChanged();
            }
        }

        public IReadOnlyList<FileExtension> ActiveExtensions { get; private set; }

        public IReadOnlyList<ItemType> ItemTypes
        {
            get { return mItemTypes; }
        }

        public ItemType ModelItemType { get; private set; }

        public ItemType MaterialItemType { get; private set; }

        public ItemType ImageItemType { get; private set; }

        public ItemType VideoItemType { get; private set; }

        public ItemType AudioItemType { get; private set; }

        public ItemType OtherItemType { get; private set; }

        public ItemType UnknownItemType { get; private set; }

        public ItemType BIMItemType { get; private set; }

        public ItemType CADItemType { get; private set; }

        public ItemType ScriptItemType { get; private set; }

        public IEnumerable<string> ModelFileExtensions
        {
            get { return ModelItemType.AllExtensions.Select(e => e.Value); }
        }

        public IEnumerable<string> MaterialFileExtensions
        {
            get { return MaterialItemType.AllExtensions.Select(e => e.Value); }
        }

        public IEnumerable<string> ImageFileExtensions
        {
            get { return ImageItemType.AllExtensions.Select(e => e.Value); }
        }

        public IEnumerable<string> VideoFileExtensions
        {
            get { return VideoItemType.AllExtensions.Select(e => e.Value); }
        }

        public IEnumerable<string> OtherFileExtensions
        {
            get { return OtherItemType.AllExtensions.Select(e => e.Value); }
        }

        #endregion

        #region Events

        public event EventHandler GlobalFileTypesListChanged;

        public event SingleValueArgsEventHandler<ItemTypeID> ItemTypeExtensionsChanged;

        public event SingleValueArgsEventHandler<ItemType> ItemTypeIsActiveStateChanged;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public ItemsTypeSystem(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;

            ModelItemType = new ModelItemType();
            MaterialItemType = new MaterialItemType();
            ImageItemType = new ImageItemType();
            VideoItemType = new VideoItemType();
            OtherItemType = new OtherItemType();
            AudioItemType = new AudioItemType();
            BIMItemType = new BIMItemType();
            CADItemType = new CADItemType();
            ScriptItemType = new ScriptItemType ();
            UnknownItemType = new UnknownItemType();

            // The order of this array sets the order of extensions in the global list and the
            // order of the states passed to the resolver.
            mItemTypes = ImmutableArray.Create(new ItemType[]{
                ModelItemType, MaterialItemType, ImageItemType,
                VideoItemType, AudioItemType, BIMItemType, 
                CADItemType, ScriptItemType, OtherItemType, 
                UnknownItemType });
            
            // This call must come after every type property and mItemTypes are assigned, because
            // Initialize reads them.
            Initialize();
        }

        #endregion

        #region State

        /// <summary>
        /// The argument must derive from ItemTypeBase, or the cast throws InvalidCastException.
        /// Disabled types are saved as a string of "id;" entries. For example, starting from "3;",
        /// disabling type 5 gives "3;5;", and enabling type 3 then leaves "5;".
        /// </summary>
        public void ChangeIsActiveState(ItemType itemType, bool isActive)
        {
            ((ItemTypeBase)itemType).SetIsActive(isActive);

            // Save the changed state
            var typeString = mSettingsProvider.TryGetStringValue(ItemTypeSystemSettingsKeys.DisabledTypeIDs);
            
            // A missing setting is treated as empty so that the Replace and append below work on a
            // real string.
            if (typeString == null)
            {
                typeString = string.Empty;
            }

            if (isActive)
            {
                // TypeID will be removed
                typeString = typeString.Replace(string.Format("{0};", (int)itemType.TypeID), string.Empty);
            }
            else
            {
                // TypeID will be added
                typeString += string.Format("{0};", (int)itemType.TypeID);
            }

            // The order is save, then the active-state event, then the refresh. So
            // ItemTypeIsActiveStateChanged handlers still see the old GlobalFileTypesList, and the
            // refresh may then raise GlobalFileTypesListChanged.
            mSettingsProvider.SetStringValue(ItemTypeSystemSettingsKeys.DisabledTypeIDs, typeString);
            RaiseItemTypeIsActiveStateChanged(itemType);
            RefreshGlobalFileTypesList();
        }

        #endregion

        #region ActiveExtensions

        public void SetActiveExtensions(IEnumerable<FileExtension> fileExtensions)
        {
            // A copy of the input is stored, so later changes to the caller's collection do not
            // change ActiveExtensions.
            ActiveExtensions = fileExtensions.ToImmutableArray();

            mSettingsProvider.SetStringValue(ItemTypeSystemSettingsKeys.ActiveExtensions, fileExtensions.ToExtensionsString());

            // Recomputing the list raises GlobalFileTypesListChanged only if the resulting string
            // actually differs.
            RefreshGlobalFileTypesList();
        }

        #endregion

        #region CustomExtensions

        /// <summary>
        /// The item type saves its own custom extensions through the provider it is given. This
        /// method raises only ItemTypeExtensionsChanged and does not recompute the global list.
        /// </summary>
        public void SetCustomExtensions(ItemType itemType, IReadOnlyList<FileExtension> fileExtensions)
        {
            ((ItemTypeBase)itemType).SetCustomExtensions(fileExtensions, mSettingsProvider);

            RaiseItemTypeExtensionsChanged(itemType.TypeID);
        }

        #endregion

        #region Initialize

        private void Initialize()
        {
            try
            {
                // The provider is initialized with this component's name before any value is read
                // or written.
                mSettingsProvider.Initialize(ComponentName);

                // Extensions
                var initializer = new ExtensionsInitializer(mSettingsProvider);
                // Default extension settings are seeded first, and then the updater runs. Both
                // finish before any per-type custom extensions are read.
                initializer.Run();

                var extensionUpdater = new ExtensionsUpdater(mSettingsProvider);
                extensionUpdater.Run();

                InitializeCustomExtensions();
                InitializeActiveExtensions();
                InitializeDisabledFileTypes();
                InitializeGlobalFileTypesList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while initializing itemTypeSystem");
            }
        }

        private void InitializeCustomExtensions()
        {
            // Every type receives the combined set of all types' default extensions, not just its
            // own.
            var defaultExtensions = mItemTypes.SelectMany(t => t.DefaultExtensions).ToHashSet();

            foreach(ItemTypeBase type in mItemTypes)
            {
                type.InitializeCustomExtentions(mSettingsProvider, defaultExtensions);
            }
        }

        private void InitializeActiveExtensions()
        {
            var activeExtensionsString = mSettingsProvider.TryGetStringValue(ItemTypeSystemSettingsKeys.ActiveExtensions);
            
            // A stored value such as "*a;*b;" has its asterisks removed and is split on ';', which
            // gives "a" and "b". A missing or empty value falls back to the defaults.
            if (activeExtensionsString.IsNotNullOrEmpty())
            {
                ActiveExtensions = activeExtensionsString
                    .Replace("*", string.Empty)
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .ToFileExtensionsImmutableArray();
            }
            else
            {
                ActiveExtensions = ItemTypesExtensions.DefaultActiveExtensions;
            }
        }

        private void InitializeDisabledFileTypes()
        {
            try
            {
                var typeString = mSettingsProvider.TryGetStringValue(ItemTypeSystemSettingsKeys.DisabledTypeIDs);

                if (typeString.IsNullOrEmpty())
                {
                    return;
                }

                var typeIDs = typeString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                
                // If an entry is not numeric, int.Parse throws. The catch below logs the error,
                // and any types already disabled before that entry stay disabled.
                foreach (int typeID in typeIDs.Select(id => int.Parse(id)))
                {
                    var type = mItemTypes.FirstOrDefault(t => (int)t.TypeID == typeID);

                    // IDs that match no known type are ignored.
                    if (type != null)
                    {
                        ((ItemTypeBase)type).SetIsActive(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while initializing disabled types");
            }
        }

        private void InitializeGlobalFileTypesList()
        {
            // Setting the field directly avoids raising an event while the object is still being
            // constructed.
            mGlobalFileTypesList = GetGlobalFileTypesListString();
        }

        #endregion

        #region RefreshGlobalFileTypesList

        private void RefreshGlobalFileTypesList()
        {
            GlobalFileTypesList = GetGlobalFileTypesListString();
        }

        private string GetGlobalFileTypesListString()
        {
            // An extension is kept only if its type is active and it is also in ActiveExtensions.
            // Contains uses FileExtension equality.
            var activeExtensions = mItemTypes
                .Where(t => t.IsActive)
                .SelectMany(t => t.AllExtensions)
                .Where(e => ActiveExtensions.Contains(e));

            var builder = new StringBuilder();

            foreach (var extension in activeExtensions)
            {
                // Each extension is written through its string formatting with a leading "*" and a
                // trailing ";". For example, extensions x and y give "*x;*y;".
                builder.AppendFormat("*{0};", extension);
            }

            return builder.ToString();
        }
        
        #endregion

        #region ItemTypeResolver

        public IItemTypeResolver CreateTypeResolver()
        {
            // The Unknown type is left out of the state array and passed separately. Each type's
            // state is read when the resolver is created.
            return new ItemTypeResolver(ItemTypes
                .Where(t => t.TypeID != ItemTypeID.Unknown)
                .Select(t => t.GetState())
                .ToArray(),
                UnknownItemType);
        }

        #endregion

        #region RaiseEvents

        private void RaiseGlobalFileTypesChanged()
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            var eventHandler = GlobalFileTypesListChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        private void RaiseItemTypeIsActiveStateChanged(ItemType type)
        {
            var eventHandler = ItemTypeIsActiveStateChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new SingleValueEventArgs<ItemType>(type));
            }
        }

        private void RaiseItemTypeExtensionsChanged(ItemTypeID typeID)
        {
            var eventHandler = ItemTypeExtensionsChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new SingleValueEventArgs<ItemTypeID>(typeID));
            }
        }

        #endregion
    }
}
