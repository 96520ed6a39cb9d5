/*
 * Settings store for studio preview generation: a settable studios directory with a change event,
 * and the generation settings.
 */
using Connecter.IO;
using sybelio;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IItemPreviewWithStudioGenerationSettingsProvider
	{
		DirectoryPath StudiosDirectoryPath { get; set; }
		PreviewWithStudioGenerationSettings PreviewWithStudioGenerationSettings { get; set; }

		event SingleValueArgsEventHandler<DirectoryPath> StudiosDirectoryPathChanged;
	}
}
