/*
 * Runs against the main database after its updates and fills in missing Guid values. Rows in Items
 * and then Previews whose Guid is NULL each get a fresh string Guid, written by one UPDATE per
 * row. It runs on a background task started by the base class's RunAsync.
 */
using Connecter.DataAccess;
using Connecter.Model.Personal;
using System.Linq;

namespace Connecter.Personal
{
    internal class UpdateEmtpyItemGuidsPostUpdateAction : PersonalWorkspacePostUpdateAction
    {
        protected override void OnRun(IPersonalWorkspace workspace)
        {
            // Add Guid to all asset without Guid (this can happen if they were dragged from old version .kis file into the project)
            AddGuidToItemsWithoutGuids(workspace);
            AddGuidsToPreviewsWithoutGuids(workspace);
        }

        private static void AddGuidToItemsWithoutGuids(IPersonalWorkspace workspace)
        {
            var itemsWithNoGuidDTOs = SQLiteUtil.GetObjectsFromTable(workspace.MainDatabasePath.FullPath, "Items", "WHERE Guid IS NULL");
            if (itemsWithNoGuidDTOs.Any())
            {
                foreach (var itemDto in itemsWithNoGuidDTOs)
                {
                    // NewStringGuid is called per row, so every row gets its own value. The Guid
                    // IS NULL condition leaves alone a row that gained a Guid after the query.
                    SQLiteUtil.ExecuteNonQuery(workspace.MainDatabasePath.FullPath, string.Format("UPDATE Items SET Guid = '{0}' WHERE ID = {1} AND Guid IS NULL;", GuidGenerator.NewStringGuid(false), itemDto.ID));
                }
            }
        }

        private static void AddGuidsToPreviewsWithoutGuids(IPersonalWorkspace workspace)
        {
            var previewsWithNoGuidDtos = SQLiteUtil.GetObjectsFromTable(workspace.MainDatabasePath.FullPath, "Previews", "WHERE Guid IS NULL");
            if (previewsWithNoGuidDtos.Any())
            {
                foreach (var itemDto in previewsWithNoGuidDtos)
                {
                    SQLiteUtil.ExecuteNonQuery(workspace.MainDatabasePath.FullPath, string.Format("UPDATE Previews SET Guid = '{0}' WHERE ID = {1} AND Guid IS NULL;", GuidGenerator.NewStringGuid(false), itemDto.ID));
                }
            }
        }
    }
}
