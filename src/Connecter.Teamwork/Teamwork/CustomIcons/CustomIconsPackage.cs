using System;

namespace Connecter.Teamwork.CustomIcons
{
	/// <summary>
	/// Represents a custom icons package
	/// </summary>
	internal class CustomIconsPackage
	{
		/// <summary>
		/// Gets the unique identifier of the package.
		/// </summary>
		public Guid Guid { get; private set; }
		
		/// <summary>
		/// Gets the version of the package.
		/// </summary>
		public Version Version { get; private set; }

		/// <summary>
		/// Gets the name of the package.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The constructor is the only way to set these values, so an instance never changes after
		/// creation.
		/// </summary>
		public CustomIconsPackage(Guid guid, Version version, string name)
		{
			this.Guid = guid;
			this.Version = version;
			this.Name = name;
		}
	}
}
