/*
 * Holds three path strings for a Rhino plugin configuration, set through the properties or the
 * three-argument constructor. Nothing here checks them for null.
 */
namespace Connecter.Model.Components.Rhino
{
	internal class RhinoPluginconfig
	{
		#region Properties

		public string TagsFilePath { get; set; }

		public string RootFoldersFilePath { get; set; }

		public string MessagesDirectoryPath { get; set; }

		#endregion

		#region Construction

		public RhinoPluginconfig()
		{
		}

		public RhinoPluginconfig(string messagesDirectoryPath, string tagsFilePath, string rootFoldersFilePath)
		{
			MessagesDirectoryPath = messagesDirectoryPath;
			RootFoldersFilePath = rootFoldersFilePath;
			TagsFilePath = tagsFilePath;
		}

		#endregion
	}
}
