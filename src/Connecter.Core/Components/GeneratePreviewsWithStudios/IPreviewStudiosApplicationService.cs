/*
 * Application-level studio commands: add a studio, optionally from a given file, edit one, or
 * remove several.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IPreviewStudiosApplicationService
	{
		/// <summary>
		/// studioFilePath is null when the caller omits it.
		/// </summary>
		Task AddNewStudioAsync(FilePath studioFilePath = null);
		Task EditStudioAsync(IPreviewRenderingStudio studio);
		Task RemoveStudiosAsync(IEnumerable<IPreviewRenderingStudio> studios);
	}
}
