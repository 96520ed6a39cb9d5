/*
 * Central contract for rendering item previews through studio files: it manages a studios
 * directory, local and web studios, templates that group studios, and starts generation actions
 * for items. Changes are announced through events carrying the affected studios, a template or the
 * new directory. Studio and template changes report a StudiosActionStatus or a result object,
 * whose codes include an unset directory and one missing from the file system.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IItemPreviewWithStudioGenerationManager : IActionsWithExuctionStatusManager<IGeneratePreviewsAction>
	{
		/// <summary>
		/// Paired with StudiosLibraryDirectoryChanged, whose argument is the DirectoryPath.
		/// </summary>
		DirectoryPath StudiosDirectoryPath { get; }

		event SingleValueArgsEventHandler<IEnumerable<IPreviewRenderingStudio>> StudiosAdded;
		event SingleValueArgsEventHandler<IEnumerable<IPreviewRenderingStudio>> StudiosUpdated;
		event SingleValueArgsEventHandler<IEnumerable<IPreviewRenderingStudio>> StudiosRemoved;
		event SingleValueArgsEventHandler<IEnumerable<IPreviewRenderingStudio>> StudiosDownloaded;

		event SingleValueArgsEventHandler<IRenderWithStudioTemplate> TemplateAdded;
		event SingleValueArgsEventHandler<IRenderWithStudioTemplate> TemplateRemoved;
		
		event SingleValueArgsEventHandler<DirectoryPath> StudiosLibraryDirectoryChanged;

		/// <summary>
		/// SupportsFormat tests an item file's extension and SupportsStudio a studio file's
		/// extension; IItemPreviewWithStudioGenerator declares the same pair.
		/// </summary>
		bool SupportsFormat(FileExtension format);
		bool SupportsStudio(FileExtension studioFormat);

		string GetHostApp(IPreviewRenderingStudio studio);
		
		/// <summary>
		/// The awaited boolean is this call's only report of its outcome; it returns no
		/// StudiosActionStatus.
		/// </summary>
		Task<bool> EnsureStudiosDirectoryPathAsync();
		Task ChangeStudioDirectoryPathAsync(DirectoryPath directoryPath);


		/// <summary>
		/// Of this interface's members, only GetTemplatesAsync, GetStudiosFromWebAsync and
		/// GetLocalStudiosAsync take a CancellationToken; the other calls cannot be cancelled
		/// through a token.
		/// </summary>
		Task<GetTemplatesResult> GetTemplatesAsync(CancellationToken cancellation);
		/// <summary>
		/// A template is built from a name and a set of studios; IRenderWithStudioTemplate keeps
		/// them as StudioGuids.
		/// </summary>
		Task<AddTemplateResult> AddTemplateAsync(string name, IEnumerable<IPreviewRenderingStudio> studios);
		Task<StudiosActionStatus> RemoveTemplateAsync(IRenderWithStudioTemplate template);
		Task<StudiosActionStatus> RenameTemplateAsync(IRenderWithStudioTemplate template, string newName);
		
		Task<IEnumerable<IPreviewRenderingStudio>> GetStudiosFromWebAsync(CancellationToken cancellation);
		Task<GetLocalStudiosResult> GetLocalStudiosAsync(CancellationToken cancellation);

		Task<StudiosActionStatus> DownloadStudioAsync(IPreviewRenderingStudio studio);

		/// <summary>
		/// New studios come from PreviewRenderingStudioDetails, and UpdateStudioAsync applies the
		/// same details type to an existing studio.
		/// </summary>
		Task<AddStudioResult> AddNewStudioAsync(PreviewRenderingStudioDetails details);
		Task<StudiosActionStatus> UpdateStudioAsync(IPreviewRenderingStudio studio, PreviewRenderingStudioDetails details);
		Task<StudiosActionStatus> RemoveStudioAsync(IPreviewRenderingStudio studio);
		


		Task GenerateLibraryManifestAsync(DirectoryPath destDirectoryPath);
		Task<PackageStudioResult> PackageStudioAsync(DirectoryPath destDirectoryPath, FilePath studioFilePath, PackagePreviewRenderingStudioDetails details);

		/// <summary>
		/// Takes items, studios and settings together; the settings supply the timeout and the two
		/// warning flags.
		/// </summary>
		Task<StartGeneratePreviewsResult> StartGeneratePreviewActionsAsync(IEnumerable<IBaseItem> items, IEnumerable<IPreviewRenderingStudio> studios, IPreviewWithStudioGenerationSettings settings);
	}
}
