/*
 * Main database step 8: adds a text Guid column to Previews, left NULL for existing rows until
 * UpdateEmtpyItemGuidsPostUpdateAction fills it.
 */
using Connecter.DataAccess;

namespace Connecter.Personal
{
    internal class UpdateToVer8_AddGuidToPreviews : DatabaseUpdateBase
    {
        public override int Version { get { return 8; } }

        protected override bool OnUpdateDatabase(string databaseFullPath)
        {
            string addGuidColumnScript = "ALTER TABLE Previews ADD COLUMN Guid text";
            SQLiteUtil.ExecuteNonQuery(databaseFullPath, addGuidColumnScript);

            return true;
        }
    }
}
