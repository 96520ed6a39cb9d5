/*
 * Tells a file from a folder; the default value is File.
 */
namespace Connecter.Components.Integration
{
	internal enum FileSystemItemType
	{
		File,
		Folder
	}
}
