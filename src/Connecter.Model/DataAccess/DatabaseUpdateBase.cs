/*
 * Base for one database update step: a subclass applies its change in OnUpdateDatabase, and the
 * file's SQLite user version is set to Version only when that returns true.
 */
using System;

namespace Connecter.DataAccess {
    public abstract class DatabaseUpdateBase : IDatabaseUpdate {
        public abstract int Version {
            get;
        }

        protected abstract bool OnUpdateDatabase(string databaseFullPath);

        public bool UpdateDatabase(string databaseFullPath) {
            if (this.OnUpdateDatabase(databaseFullPath)) {
                SQLiteUtil.SetDBUserVersion(databaseFullPath, Version);
                return true;
            }

            return false;
        }
    }
}
