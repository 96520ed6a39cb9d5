/*
 * Describes one stored object by ID, name, size and update time; FilePath wraps Name as a
 * WebFilePath.
 */
using System;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
	internal class StoreObject
	{
		public string ID { get; set; }

		public string Name { get; set; }

		public long Size { get; set; }

		public DateTime Updated { get; set; }

		public WebFilePath FilePath => new WebFilePath(Name);
	}
}
