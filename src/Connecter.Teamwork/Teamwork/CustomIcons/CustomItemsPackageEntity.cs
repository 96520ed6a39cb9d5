/*
 * Persistence shape of one icon package row, with Version kept as a string; Entity Framework
 * builds instances through the private parameterless constructor.
 */
using System;

namespace Connecter.Teamwork.CustomIcons
{
	internal class CustomItemsPackageEntity
	{
		public long ID { get; private set; }

		public Guid Guid { get; private set; }

		public string Version { get; private set; }

		public string Name { get; private set; }

		private CustomItemsPackageEntity()
		{
		}

		public CustomItemsPackageEntity(Guid guid, string version, string name)
		{
			this.Guid = guid;
			this.Version = version;
			this.Name = name;
		}
	}
}
