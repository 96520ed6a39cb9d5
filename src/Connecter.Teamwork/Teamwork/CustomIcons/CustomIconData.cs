using System;

namespace Connecter.Teamwork.CustomIcons
{
	/// <summary>
	/// Represents information about a custom icon
	/// </summary>
	internal class CustomIconData
	{
		/// <summary>
		/// Gets the unique identifier of the icon.
		/// </summary>
		public Guid Guid { get; private set; }

		/// <summary>
		/// Gets the index of the icon withing a package.
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// Gets the name of the icon.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the data of the icon. How this is interpreted depends on the corresponding icon type.
		/// </summary>
		public string Data { get; private set; }

		/// <summary>
		/// The constructor is the only way to set these values, so an instance never changes after
		/// creation.
		/// </summary>
		public CustomIconData(Guid guid, string name, string data, int index)
		{
			this.Guid = guid;
			this.Name = name;
			this.Data = data;
			this.Index = index;
		}
	}
}
