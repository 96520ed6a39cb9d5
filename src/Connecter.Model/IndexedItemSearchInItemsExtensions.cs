/*
 * Flattens item data into strings and stores each one under a named searchable field of an
 * IndexedItem, using the field-name constants from ItemSearchIndexFactory. Collections are joined
 * with a space after every element, so the stored text always ends in a space, and an empty
 * collection yields an empty string that is still stored.
 */
using System.Collections.Generic;
using System.Text;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Search;

namespace Connecter.Model
{
	internal static class IndexedItemSearchInItemsExtensions
	{
		public static void AddFileName(this IndexedItem index, FileName fileName)
		{
			index.AddSearchableField(ItemSearchIndexFactory.FileName, fileName.Value);
		}

		public static void AddTags(this IndexedItem index, IEnumerable<ITag> tags)
		{
			var tagsNames = new StringBuilder();
			foreach (var tag in tags)
			{
				tagsNames.AppendFormat("{0} ", tag.Name);
			}

			index.AddSearchableField(ItemSearchIndexFactory.Tags, tagsNames.ToString());
		}

		public static void AddDescription(this IndexedItem index, string description)
		{
			index.AddSearchableField(ItemSearchIndexFactory.Description, description);
		}

		public static void AddKeywords(this IndexedItem index, IEnumerable<string> keywords)
		{
			var keywordsString = new StringBuilder();
			foreach (var keyword in keywords)
			{
				keywordsString.AppendFormat("{0} ", keyword);
			}

			index.AddSearchableField(ItemSearchIndexFactory.ImageKeywords, keywordsString.ToString());
		}

		public static void AddCustomProperties(this IndexedItem index, IEnumerable<ICustomPropertyInstance> customProperties)
		{
			var keywordsString = new StringBuilder();
			foreach (var customProperty in customProperties)
			{
				// Each property becomes name=value from GetValueAsString, so two properties give,
				// for example, "Width=10 Color=red " with a trailing space.
				keywordsString.AppendFormat("{0}={1} ", customProperty.Name, customProperty.GetValueAsString());
			}

			index.AddSearchableField(ItemSearchIndexFactory.CustomProperties, keywordsString.ToString());
		}
	}
}
