/*
 * Holds two filename-analysis option sets, one for asset names and one for preview image names.
 * Both are built with texture and date classification switched off, and neither can be replaced
 * after construction.
 */
using Connecter.Components.FilenameAnalizer;

namespace Connecter.Components.AutoAssignPreviews
{
	public class AutoAssignFilenameAnalizerOptions
	{
		public AnalizeFilenameOptions AssetFilenameOptions { get; private set; }
		public AnalizeFilenameOptions PreviewFilenameOptions { get; private set; }

		public AutoAssignFilenameAnalizerOptions()
		{
			AssetFilenameOptions = new AnalizeFilenameOptions
			{
				DisableTextureClassification = true,
				DisableDateClassification = true
			};

			PreviewFilenameOptions = new AnalizeFilenameOptions
			{
				DisableTextureClassification = true,
				DisableDateClassification = true
			};
		}
	}
}
