/*
 * Main database step 9: creates DynamicSubsets with an autoincrement ID and required text Guid and
 * Data. As the highest step listed, it sets CurrentWorkspaceVersion to 9.
 */
using Connecter.DataAccess;

namespace Connecter.Personal
{
    internal class UpdateToVer9_AddDynamicSubsetsTable : DatabaseUpdateBase
    {
        public override int Version { get { return 9; } }

        protected override bool OnUpdateDatabase(string databaseFullPath)
        {
            string createDynamicSubsetTable = @"CREATE TABLE [DynamicSubsets]
                (
	                [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
	                [Guid] TEXT NOT NULL, 
	                [Data] TEXT NOT NULL
                );";

            SQLiteUtil.ExecuteNonQuery(databaseFullPath, createDynamicSubsetTable);

            return true;
        }
    }
}
