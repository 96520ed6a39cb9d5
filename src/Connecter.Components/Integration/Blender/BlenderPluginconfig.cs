/*
 * Carries four path strings for the Blender plugin. The parameterless constructor allows the
 * properties to be set afterwards, and the other constructor sets all four at once.
 */
namespace Connecter.Components.Integration.Blender
{
	internal class BlenderPluginconfig
	{
		public string TagsFilePath { get; set; }
		public string RootFoldersFilePath { get; set; }
		public string MessagesDirectoryPath { get; set; }

		public string DropFilePath { get; set; }

		public BlenderPluginconfig() {}

		/// <summary>
		/// The parameter order is messages, tags, root folders, then drop file, which differs from
		/// the order the properties are declared in.
		/// </summary>
		public BlenderPluginconfig(string messagesDirectoryPath, string tagsFilePath, string rootFoldersFilePath, string dropFilePath)
		{
			MessagesDirectoryPath = messagesDirectoryPath;
			RootFoldersFilePath = rootFoldersFilePath;
			TagsFilePath = tagsFilePath;
			DropFilePath = dropFilePath;
		}
	}
}
