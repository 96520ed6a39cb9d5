/*
 * Creates the DynamicSubsets table as schema step 5, where each row holds a text Guid and text
 * Data under an autoincrement ID.
 */
namespace Connecter.Teamwork.Serverless.DataAccess
{
    using System;
    using sybelio.ComponentModel;
    using sybelio.Diagnostics;
    using Connecter.DataAccess;

    /// <summary>
    /// Updates to the coprrect database schema the local database
    /// </summary>
    internal class UpdateToVer5_AddDynamicSubsetsTable : DatabaseUpdateBase
    {
        public override int Version => 5;

        protected override bool OnUpdateDatabase(string databaseFullPath)
        {
            SQLiteUtil.ExecuteNonQuery(databaseFullPath, $@"CREATE TABLE [DynamicSubsets]
                (
	                [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
	                [Guid] TEXT NOT NULL, 
	                [Data] TEXT NOT NULL
                );");
            // Returns true whatever the execute call reports, so this step's result does not
            // depend on the statement succeeding.
            return true;
        }
    }
}
