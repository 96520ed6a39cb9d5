/*
 * Reads and writes the auto-assign previews settings through a component settings store that the
 * constructor binds to one component name, so every later property access works within that
 * component's storage. Each property maps to a fixed integer key and is stored either as JSON or
 * as a bool. MEF exports one shared instance of this provider.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Model;

namespace Connecter.ViewModels.AutoAssignPreviews_v2
{
    [Export(typeof (IAutoAssignSettingsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AutoAssignPreviewsSettingsProvider : IAutoAssignSettingsProvider
    {
        private const string ComponentName = "AutoAssignPreviews";
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IComponentSettingsProvider mComponentSettingsProvider;

        public ItemPreviewsMatchSettings_v2 Settings
        {
            get
            {
                // The factory supplies a fresh settings object, built from the item type system,
                // when the store provides none for key 2.
                return mComponentSettingsProvider.TryGetSettingValueJSON(
                    2,
                    () => new ItemPreviewsMatchSettings_v2(mItemTypeSystem));
            }
            set { mComponentSettingsProvider.SetSettingValueJSON(2, value); }
        }

        public IEnumerable<PatternPairHistoryEntry> PatternHistory
        {
            get
            {
                // Entries whose IsEmpty is true are removed from the loaded list before it is
                // returned, so callers get only the non-empty history entries.
                var entries = mComponentSettingsProvider.TryGetListSettingValueJSON<PatternPairHistoryEntry>(3);
                if (entries.Any())
                {
                    var emptyEntries = entries.Where(e => e.IsEmpty()).ToArray();
                    if (emptyEntries.Any())
                    {
                        entries.RemoveRange(emptyEntries);
                    }
                }
                return entries;
            }
            set { mComponentSettingsProvider.SetSettingValueJSON(3, value); }
        }

        public bool ShowInfoDialogWhenStartingTool
        {
            // Falls back to true when key 4 holds no value.
            get { return mComponentSettingsProvider.TryGetBoolValue(4, true); }
            set { mComponentSettingsProvider.SetBoolValue(4, value); }
        }

        [ImportingConstructor]
        public AutoAssignPreviewsSettingsProvider(
            IItemTypeSystem itemTypeSystem,
            IComponentSettingsProvider componentSettingsProvider)
        {
            mItemTypeSystem = itemTypeSystem;
            mComponentSettingsProvider = componentSettingsProvider;
            // Runs in the constructor, so every property access afterwards goes to this
            // component's settings.
            mComponentSettingsProvider.Initialize(ComponentName);
        }
    }
}
