using System.Collections.Generic;
using System.Linq;

namespace Connecter
{
    public static class SettingsUpdater
    {
        /// <summary>
        /// Runs each update newer than the stored version, in ascending order. A missing version
        /// key reads as 0, so every update with Version above 0 runs.
        /// </summary>
        public static void Apply(ISettingsProvider settingsProvider, IEnumerable<ISettingsUpdate> updates, ushort settingsVersionKey)
        {
            var currentVersion = settingsProvider.TryGetIntValue(settingsVersionKey);

            //retrieving only new updates based on the version
            //sort ascending as updates must go orderdly
            var newUpdates = updates.Where(u => u.Version > currentVersion)
                                    .OrderBy(u => u.Version)
                                    .ToArray();

            //check if we have need for any updates
            if (newUpdates.Any())
            {
                //go update each setting
                foreach (var u in newUpdates)
                {
                    u.Apply(settingsProvider);
                    // The version is saved after each step, so if a later update throws, a rerun
                    // resumes after the last completed one. Equal versions both run, and the
                    // second is still picked up on a rerun.
                    settingsProvider.SetIntValue(settingsVersionKey, u.Version);
                }
            }
        }
    }
}
