/*
 * Main database step 4: adds a text Guid column to Tags, then reads every tag row and writes them
 * all back in one UpdateProperties call, each with a freshly generated Guid. The post-update
 * action covers only Items and Previews, so existing tags get their Guids here.
 */
using Connecter.DataAccess;

namespace Connecter.Personal
{
    internal class UpdateToVer4_AddGuidToTags : DatabaseUpdateBase
    {
        public override int Version { get { return 4; } }

        protected override bool OnUpdateDatabase(string databaseFullPath)
        {
            string addGuidColumnScript = "ALTER TABLE Tags ADD COLUMN Guid text";
            SQLiteUtil.ExecuteNonQuery(databaseFullPath, addGuidColumnScript);

            var tagDTOs = SQLiteUtil.GetObjectsFromTable(databaseFullPath, "Tags", null);

            foreach (var tagDTO in tagDTOs)
            {
                tagDTO.SetPropertyValue("Guid", GuidGenerator.NewStringGuid(false));
            }

            SQLiteUtil.UpdateProperties(databaseFullPath, "Tags", tagDTOs);

            return true;
        }
    }
}
