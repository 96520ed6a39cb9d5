/*
 * Main database step 5: adds an OrderingPriority column to Tags and moves each tag's numeric
 * Description into it, clearing Description.
 */
using Connecter.DataAccess;
using System.Globalization;
using System.Linq;

namespace Connecter.Personal
{
	internal class UpdateToVer5_AddOrderingPrioerityToTags : DatabaseUpdateBase
	{
		public override int Version { get { return 5; } }

		protected override bool OnUpdateDatabase(string databaseFullPath)
		{
			string addOrderingPriorityColumnScript = "ALTER TABLE Tags ADD COLUMN OrderingPriority double";
			SQLiteUtil.ExecuteNonQuery(databaseFullPath, addOrderingPriorityColumnScript);

			var tagDTOs = SQLiteUtil.GetObjectsFromTable(databaseFullPath, "Tags", null);

			foreach (var tagDTO in tagDTOs)
			{
				double priority = 0.0;
				// Example: Description "2.5" gives priority 2.5 and a null Description. "abc"
				// fails TryParse, which sets priority to 0, and Description is still cleared. A
				// missing or empty Description leaves priority at 0.0 and Description untouched.
				var propertyValue = tagDTO.Properties.FirstOrDefault(p => p.Name == "Description");

				if (propertyValue != null && !string.IsNullOrEmpty((string)propertyValue.Value))
				{
					double.TryParse((string)propertyValue.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out priority);
					tagDTO.SetPropertyValue("Description", null);
				}

				tagDTO.SetPropertyValue("OrderingPriority", priority);
			}

			SQLiteUtil.UpdateProperties(databaseFullPath, "Tags", tagDTOs);

			return true;
		}
	}
}
