using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace Connecter.DataAccess
{
    /// <summary>
    /// Entity Framework configuration named in the program's config file (entityFramework
    /// codeConfigurationType). The contexts hand Entity Framework a ready SQLiteConnection, and the
    /// System.Data.SQLite build in use does not report its provider factory from the connection,
    /// so it is given here; every other connection is resolved as usual.
    /// </summary>
    public class SQLiteDbConfiguration : DbConfiguration
    {
        public SQLiteDbConfiguration()
        {
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());
        }

        private class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
