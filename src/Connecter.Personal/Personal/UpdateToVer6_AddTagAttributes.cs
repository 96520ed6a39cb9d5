/*
 * Main database step 6: creates TagAttributes, where each row belongs to a tag through TagID and
 * repeats its TagGUID, with integer Attribute and text Value all required. SQLite applies the
 * cascade delete only on connections with foreign key enforcement switched on.
 */
using Connecter.DataAccess;

namespace Connecter.Personal
{
	internal class UpdateToVer6_AddTagAttributes : DatabaseUpdateBase
	{
		public override int Version { get { return 6; } }

		protected override bool OnUpdateDatabase(string databaseFullPath)
		{
			string addTagAttributesTableScript = @"CREATE TABLE [TagAttributes](
                    [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                    [TagID] integer NOT NULL CONSTRAINT [FK_Tags_0] REFERENCES [Tags]([ID]) ON DELETE CASCADE, 
                    [TagGUID] text NOT NULL, 
                    [Attribute] integer NOT NULL, 
                    [Value] text NOT NULL);
                    ";
			SQLiteUtil.ExecuteNonQuery(databaseFullPath, addTagAttributesTableScript);

			return true;
		}
	}
}
