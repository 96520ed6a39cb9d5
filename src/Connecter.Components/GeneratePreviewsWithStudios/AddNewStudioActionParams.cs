/*
 * Wraps the rendering studio details that AddNewStudioAction reads through its Details property.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios
{
	class AddNewStudioActionParams
	{
		public PreviewRenderingStudioDetails Details { get; private set; }

		public AddNewStudioActionParams(PreviewRenderingStudioDetails details)
		{
			Details = details;
		}
	}
}
