/*
 * Main database step 2: drops the DBSettings table and carries none of its rows elsewhere.
 */
using Connecter.DataAccess;

namespace Connecter.Personal
{
	internal class UpdateToVer2_RemoveDBSettingsTable : DatabaseUpdateBase
	{
		private static readonly string mDropDBSettingsTableScript = "DROP TABLE DBSettings";

		public override int Version { get { return 2; } }

		protected override bool OnUpdateDatabase(string databaseFullPath)
		{
			SQLiteUtil.ExecuteNonQuery(databaseFullPath, mDropDBSettingsTableScript);

			return true;
		}
	}
}
