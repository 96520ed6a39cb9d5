/*
 * Holds the migration tool's settings under the component name TeamworkWorkspaceMigration,
 * exported as one shared instance. The provider is initialized with that name at construction.
 * EntitiesBatchCount then reads and writes its key under a reader-writer lock, with zero meaning
 * the default of 100.
 */
using Connecter.Extensibility;
using System.Threading;
using System.ComponentModel.Composition;

namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    [Export(typeof(MigrationToolSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MigrationToolSettings : IObjectWithSettings
    {
        public const string ComponentName = "TeamworkWorkspaceMigration";
        private const ushort VersionSettingKey = 1;
        private const ushort EntitiesBatchCountSettingKey = 2;
        private const int EntitiesBatchCountDefaultValue = 100;

        private readonly ReaderWriterLockSlim mLock;
        private readonly IComponentSettingsProvider mComponentSettingsProvider;


        [ImportingConstructor]
        public MigrationToolSettings(ISettingsManager settingsManager, IComponentSettingsProvider componentSettingsProvider)
        {
            mLock = new ReaderWriterLockSlim();
            mComponentSettingsProvider = componentSettingsProvider;
            mComponentSettingsProvider.Initialize(ComponentName);
        }

        public int EntitiesBatchCount
        {
            get
            {
                return mLock.DoRead(() =>
               {
                   // A missing or zero stored value reads as 100: stored 0 gives 100, while stored
                   // 250 gives 250. Nonzero values, negative ones included, are returned as
                   // stored.
                   int entitiesBatchCount = mComponentSettingsProvider.TryGetIntValue(EntitiesBatchCountSettingKey, 0);
                   if (entitiesBatchCount != 0)
                   {
                       return entitiesBatchCount;
                   }

                   return EntitiesBatchCountDefaultValue;
               });
            }
            set
            {
                mLock.DoWrite(() =>
                {
                    var setValue = value;
                    // Writing 0 stores 100 instead, so reads and writes agree that zero means the
                    // default.
                    if (setValue == 0)
                    {
                        setValue = EntitiesBatchCountDefaultValue;
                    }
                    mComponentSettingsProvider.SetIntValue(EntitiesBatchCountSettingKey, setValue);
                });
            }
        }
    }
}
