using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace Connecter.DataAccess {
    /// <summary>
    /// This allows one to connect to the SQLite database using the Entity Connection String (instead of just Native SQLite connection string).
    /// </summary>
    //https://blogs.msdn.microsoft.com/dsnotes/2013/02/13/how-to-create-a-sqlite-data-provider-for-ado-net-entity-framework-5-0/
    public class SQLiteConnectionFactory : IDbConnectionFactory {
        /// <summary>
        /// Single shared instance; the private constructor prevents others.
        /// </summary>
        static readonly SQLiteConnectionFactory msInstance = new SQLiteConnectionFactory();

        public static SQLiteConnectionFactory Instance {
            get {
                return msInstance;
            }
        }

        SQLiteConnectionFactory() {
        }

        public DbConnection CreateConnection(string databaseFullPath) {
            // The second argument lets the connection own its native handle by convention of the
            // SQLite provider; Version=3 selects the SQLite 3 file format.
            return new SQLiteConnection(string.Format("Data Source={0};Version=3", databaseFullPath), true);
        }
    }
}
