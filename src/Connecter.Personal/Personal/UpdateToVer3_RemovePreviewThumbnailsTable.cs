/*
 * Main database step 3: drops the PreviewThumbnails table outright, so its rows are discarded
 * rather than moved.
 */
using Connecter.DataAccess;

namespace Connecter.Personal
{
	internal class UpdateToVer3_RemovePreviewThumbnailsTable : DatabaseUpdateBase
	{
		private static readonly string mDropDBPreviewThumbnailsTableScript = "DROP TABLE PreviewThumbnails";
		public override int Version { get { return 3; } }

		protected override bool OnUpdateDatabase(string databaseFullPath)
		{
			SQLiteUtil.ExecuteNonQuery(databaseFullPath, mDropDBPreviewThumbnailsTableScript);

			return true;
		}
	}
}
