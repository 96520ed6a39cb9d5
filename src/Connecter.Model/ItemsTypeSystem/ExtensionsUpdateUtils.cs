/*
 * Merges extensions into one stored ';'-separated setting and then strips the same extensions from
 * every other key in CustomFileTypesKeys, so an added extension stays in only the target among
 * those keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.ItemsTypeSystem
{
	public static class ExtensionsUpdateUtils
	{
		public static void AddNewOtherTypeExtensions(IComponentSettingsProvider settingsProvider, string extensions)
		{
			AddNewExtensions(settingsProvider, extensions.ToStringArray(';'), ItemTypeSystemSettingsKeys.OtherFileTypes);
		}

		public static void AddNewExtensions(IComponentSettingsProvider settingsProvider, IEnumerable<string> extensions,
			ushort settingKey)
		{
			var customExtensions = settingsProvider.TryGetStringValue(settingKey).ToStringArray(';');
			var hash = new HashSet<string>(customExtensions);
			hash.AddRange(extensions);
			// Set semantics drop duplicates and use the default case-sensitive comparer, so .PY
			// and .py stay distinct; the joined order follows the HashSet, not the input.
			if (hash.Any())
			{
				settingsProvider.SetStringValue(settingKey, hash.ToString(';'));
				foreach (var customKey in ItemTypeSystemSettingsKeys.CustomFileTypesKeys)
				{
					if (settingKey != customKey)
					{
						RemoveExtensions(settingsProvider, extensions, customKey);
					}
				}
			}
		}

		public static void RemoveExtensions(IComponentSettingsProvider settingsProvider, IEnumerable<string> extensions,
			ushort settingKey)
		{
			var customExtensions = settingsProvider.TryGetStringValue(settingKey).ToStringArray(';');
			var hash = new HashSet<string>(customExtensions);
			hash.RemoveRange(extensions);
			// A count change means something was removed, or the stored string held duplicates
			// that the set collapsed; otherwise the setting is left untouched.
			if (hash.Count != customExtensions.Length)
			{
				settingsProvider.SetStringValue(settingKey, hash.ToString(';'));
			}
		}
	}
}
