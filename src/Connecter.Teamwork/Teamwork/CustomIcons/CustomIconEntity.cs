/*
 * Persistence shape of one custom icon: a row that names its package only by PackageGuid and keeps
 * Data as the raw string. Entity Framework builds instances through the private parameterless
 * constructor when reading rows.
 */
using System;

namespace Connecter.Teamwork.CustomIcons
{
	internal class CustomIconEntity
	{
		public long ID { get; private set; }

		public Guid PackageGuid { get; private set; }

		public Guid Guid { get; private set; }

		public string Name { get; private set; }

		public int Index { get; private set; }

		public string Data { get; private set; }

		private CustomIconEntity()
		{
		}

		public CustomIconEntity(Guid packageGuid, Guid iconGuid, string iconName, int iconIndex, string iconData)
		{
			this.PackageGuid = packageGuid;
			this.Guid = iconGuid;
			this.Name = iconName;
			this.Index = iconIndex;
			this.Data = iconData;
		}
	}
}
