/*
 * A backend that renders previews of one item file through one studio file into a previews
 * directory, naming its application and the formats it handles.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IItemPreviewWithStudioGenerator
	{
		string ApplicationName { get; }

		bool SupportsFormat(FileExtension format);
		bool SupportsStudio(FileExtension studioFormat);

		Task<GeneratePreviewsWithStudioResult> GenerateAsync(FilePath itemFilePath, FilePath studioFilePath, DirectoryPath previewsDirectoryPath, IPreviewWithStudioGenerationSettings settings, CancellationToken cancellation);
	}
}
