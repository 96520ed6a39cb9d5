/*
 * Main database step 7: adds a text Guid column to Items without filling it. Existing rows stay
 * NULL until UpdateEmtpyItemGuidsPostUpdateAction assigns values.
 */
using Connecter.DataAccess;

namespace Connecter.Personal
{
    internal class UpdateToVer7_AddGuidToItems : DatabaseUpdateBase
    {
        public override int Version { get { return 7; } }

        protected override bool OnUpdateDatabase(string databaseFullPath)
        {
            string addGuidColumnScript = "ALTER TABLE Items ADD COLUMN Guid text";
            SQLiteUtil.ExecuteNonQuery(databaseFullPath, addGuidColumnScript);


            return true;
        }
    }
}
