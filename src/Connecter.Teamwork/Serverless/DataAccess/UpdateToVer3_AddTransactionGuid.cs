namespace Connecter.Teamwork.Serverless.DataAccess
{
    using System;
    using sybelio.ComponentModel;
    using sybelio.Diagnostics;
    using Connecter.DataAccess;

    /// <summary>
    /// Updates to the coprrect database schema the workspace events database
    /// </summary>
    internal sealed class UpdateToVer3_AddTransactionGuid : DatabaseUpdateBase
    {
        public override int Version => 3;

        protected override bool OnUpdateDatabase(string databaseFullPath)
        {
            // The GUID type name gives the column no fixed type in SQLite, and existing events get
            // NULL.
            SQLiteUtil.ExecuteNonQuery(databaseFullPath, $"ALTER TABLE WorkspaceEvents ADD COLUMN TransactionGuid GUID;");
            return true;
        }
    }
}
