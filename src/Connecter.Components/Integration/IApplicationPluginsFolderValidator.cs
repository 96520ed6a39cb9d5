/*
 * Contract that checks a directory path and answers with a boolean.
 */
using Connecter.IO;

namespace Connecter.Components.Integration
{
	internal interface IApplicationPluginsFolderValidator
	{
		bool Validate(DirectoryPath directoryPath);
	}
}
