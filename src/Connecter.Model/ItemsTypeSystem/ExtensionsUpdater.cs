/*
 * Brings stored extension settings up to date by applying versioned updates that have not run yet.
 * Run applies the public update list and records progress under the Version key.
 * ApplyInternalUpdates does the same for its own list under the separate InternalVersion key.
 */
using System.Collections.Generic;
using Connecter.Model.ItemsTypeSystem;
using System.Linq;

namespace Connecter.Model.ItemsTypeSystem
{
    class ExtensionsUpdater //Intent: Updates extensions I.e. if user is installing update
    {
        readonly IComponentSettingsProvider mSettingsProvider;

        public ExtensionsUpdater(IComponentSettingsProvider ettingsProvider)
        {
            mSettingsProvider = ettingsProvider;
        }

        public void Run()
        {
            ApplyPublicUpdates();
        }

        void ApplyPublicUpdates()
        {
            IEnumerable<ExtensionsUpdate> updates = CreateUpdates();

            // Max in ApplyUpdates throws on an empty sequence, so this check guards it.
            if (updates.Any())
            {
                ApplyUpdates(updates, ItemTypeSystemSettingsKeys.Version);
            }
        }

        void ApplyInternalUpdates()
        {
            IEnumerable<ExtensionsUpdate> updates = CreateInternalUpdates();

            if (updates.Any())
            {
                ApplyUpdates(updates, ItemTypeSystemSettingsKeys.InternalVersion);
            }
        }

        IEnumerable<ExtensionsUpdate> CreateUpdates()
        {
            // Order in this array does not matter, because ApplyUpdates sorts by Version.
            return new ExtensionsUpdate[] {
                new ExtensionsUpdate_To_Ver2(),
                new ExtensionsUpdate_To_Ver3_RestoreDefaultOtherFileTypes(),
                new ExtensionsUpdate_To_Ver4_AddDefaultVideoFileTypesToGlobalList(),
                new ExtensionsUpdate_To_Ver5_AddRevitFileTypesToGlobalList(),
                new ExtensionsUpdate_To_Ver6_AddMore3DFileTypesToGlobalList(),
                new ExtensionsUpdate_To_Ver7_AddGlbToGlobalList(),
                new ExtensionsUpdate_To_Ver8_AddCuapToGlobalList(),
                new ExtensionsUpdate_To_Ver9_AddNewExtensionsToGlobalList(),
                new ExtensionsUpdate_To_Ver10_AddNewExtensionsToGlobalList(),
                new ExtensionsUpdate_To_Ver11_AddNewExtensionsToGlobalList()};
        }

        IEnumerable<ExtensionsUpdate> CreateInternalUpdates()
        {
            return new ExtensionsUpdate_AddNewExtensions[]{
                new ExtensionsUpdate_AddNewExtensions()                
            };
        }

        void ApplyUpdates(IEnumerable<ExtensionsUpdate> updates, ushort versionSettingKey)
        {
            var currentVersion = mSettingsProvider.TryGetIntValue(versionSettingKey);
            // The highest Version among the given updates decides whether anything is pending.
            var maxVersion = updates.Select(u => u.Version).Max();

            if (maxVersion > currentVersion) //Intent: Found new updates, let's apply them
            {
                //Intent: Update sorted by version update from current to maximum
                var sortedUpdates = updates.Where(u => u.Version > currentVersion).OrderBy(u => u.Version);

                // Updates run in ascending Version, and the stored version is saved after each
                // one. If one fails part-way, the last completed version stays recorded and the
                // next run resumes after it. If the stored value is 7 and the list holds versions
                // 5, 8 and 9, only 8 and then 9 are applied. Two updates with the same Version
                // would both run.
                foreach (var update in sortedUpdates)
                {
                    update.Apply(mSettingsProvider); //Intent: Applies update
                    mSettingsProvider.SetIntValue(versionSettingKey, update.Version); //Intent: Updates current version
                }
            }
        }
    }
}
