using Connecter.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	/// <summary>
	/// UI-level studio actions; each confirms through a dialog and reports its outcome as pop-up
	/// notices.
	/// </summary>
	internal interface IPreviewStudiosApplicationService
	{
		/// <summary>
		/// <see cref="studioFilePath"/> is optional and can be used to add a studio from a file path
		/// </summary>
		Task AddNewStudioAsync(FilePath studioFilePath = null);

		Task EditStudioAsync(IPreviewRenderingStudio studio);

		Task RemoveStudiosAsync(IEnumerable<IPreviewRenderingStudio> studios);
	}
}
