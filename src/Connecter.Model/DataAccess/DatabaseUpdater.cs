using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Connecter.DataAccess {
    public static class DatabaseUpdater {
        public static void ApplyUpdates(string databaseFullPath, IEnumerable<IDatabaseUpdate> updates, bool throwIfDbVersionIsGreater) {
            int dbVersion = SQLiteUtil.GetDBUserVersion(databaseFullPath);
            // Max throws on an empty sequence, so at least one update must be supplied.
            int supportedDbVersion = updates.Max(u => u.Version);

            // A database newer than any known update is either rejected or left untouched.
            if (supportedDbVersion < dbVersion) {
                if (throwIfDbVersionIsGreater) {
                    throw new InvalidOperationException(string.Format("database {0} version {1} is newer than the supported one {2}",
                        Path.GetFileName(databaseFullPath), dbVersion, supportedDbVersion));
                }
                return;
            }

            // Nothing to apply when the database already matches the newest known version.
            if (supportedDbVersion == dbVersion)
                return;

            // Updates run in ascending version order; a failed step stops the ones after it,
            // so the database version never moves past a step that did not apply.
            foreach (var update in updates.OrderBy(c => c.Version)) {
                if (update.Version > dbVersion) {
                    if (update.UpdateDatabase(databaseFullPath)) {
                        dbVersion = update.Version;
                    } else {
                        break;
                    }
                }
            }
        }
    }
}
