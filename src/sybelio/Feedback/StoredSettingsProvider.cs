/*
 * Loads and saves StoredSettings as indented JSON in a fixed file inside a given directory,
 * ignoring read and write errors.
 */
using sybelio.Feedback.Services;
using Newtonsoft.Json;
using System;
using System.IO;

namespace sybelio.Feedback
{
	internal static class StoredSettingsProvider
	{
		public static StoredSettings TryReadSettings(string directoryFullPath)
		{
			// Returns null when the file is missing or cannot be read or parsed, so callers must
			// handle null.
			StoredSettings result = null;
			string storedSettingsPath = GetSettingsFileFullPath(directoryFullPath);
			if (FileService.Exists(storedSettingsPath)) {
				try {
					result = JsonConvert.DeserializeObject<StoredSettings>(FileService.ReadTextFromFile(storedSettingsPath));
				} catch (Exception) {

				}
			}
			return result;
		}

		public static void StoreSettings(string directoryFullPath, StoredSettings settings)
		{
			string storedSettingsPath = GetSettingsFileFullPath(directoryFullPath);
			// A failed write is silently dropped, and the caller gets no signal.
			try {
				FileService.WriteTextToFile(storedSettingsPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
			} catch (Exception) {
			}
		}

		private static string GetSettingsFileFullPath(string directoryFullPath)
		{
			return Path.Combine(directoryFullPath, Settings.StoredSettingsFilePath);
		}
	}
}
