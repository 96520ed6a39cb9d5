/*
 * Unpacks an in-memory zip of plugin builds into UnrealEnginePluginData items, one for each entry
 * whose name fits the expected three-part pattern.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;


using System.Threading.Tasks;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal static class UnrealEnginePluginPackageReader
	{
		public static IEnumerable<UnrealEnginePluginData> Read(byte[] packageBytes)
		{
			using (var memoryStream = packageBytes.ToMemoryStream())
			using (var packageArchive = new ZipArchive(memoryStream))
			{
				// The result is already an array, so it is fully read before the archive and the
				// stream are disposed.
				return TryGetPluginDataList(packageArchive);
			}
		}

		public static Task<IEnumerable<UnrealEnginePluginData>> ReadAsync(byte[] packageBytes)
		{
			return Task.Run(() => Read(packageBytes));
		}

		private static IEnumerable<UnrealEnginePluginData> TryGetPluginDataList(ZipArchive zipArchive)
		{
			return zipArchive.Entries.Select(e => TryGetPluginDataFromEntry(e)).Where(d => d != null).ToArray();
		}

		private static UnrealEnginePluginData TryGetPluginDataFromEntry(ZipArchiveEntry entry)
		{
			UnrealEnginePluginData data = null;

			using (var entryStream = entry.Open())
			{
				var file = entry.Name.ToFileName();

				var expectedParts = 3;
				var nameParts = file.NameWithoutExtension.Split('_');

				// Names split on underscores must give exactly three parts, so an engine name such
				// as UE_5.0 adds a fourth part and the entry is skipped.
				if (nameParts.Length == expectedParts)
				{
					var version = nameParts[1].ToVersionInfo();
					var bytes = entryStream.GetData();

					// If the third part does not parse, engineVersion is null, yet the data is
					// still created.
					UnrealEngineFoldersService.TryGetUnrealEngineVersionFromText(nameParts[2], out var engineVersion);

					data = new UnrealEnginePluginData(version, engineVersion, bytes);
				}
			}

			return data;
		}
	}
}
