namespace Connecter.Teamwork.Serverless.DataAccess
{
	using System;
	using sybelio.ComponentModel;
	using sybelio.Diagnostics;
	using Connecter.DataAccess;

	/// <summary>
	/// Updates to the coprrect database schema the local database
	/// </summary>
	internal sealed class UpdateToVer4_AddCategoryGUID : DatabaseUpdateBase
	{
		public override int Version => 4;

		protected override bool OnUpdateDatabase(string databaseFullPath)
		{
			// SQLite ADD COLUMN fills existing rows with NULL, so older tag attributes have no
			// CategoryGUID.
			SQLiteUtil.ExecuteNonQuery(databaseFullPath, $"ALTER TABLE TagAttributes ADD COLUMN CategoryGUID text");
			return true;
		}
	}
}
