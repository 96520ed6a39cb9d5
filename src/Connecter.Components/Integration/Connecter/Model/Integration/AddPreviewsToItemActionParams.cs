/*
 * Input bundle for AddPreviewsToItemAction: the target item, the preview paths, and the flags that
 * control auto-hiding and replacing existing previews, all set once in the constructor.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Integration
{
	internal class AddPreviewsToItemActionParams
	{
		public IBaseItem Item { get; private set; }

		public FilePath[] PreviewPaths { get; private set; }

		public bool AutohidePreviews { get; private set; }

		public bool RemoveOldPreviews { get; private set; }

		public AddPreviewsToItemActionParams(IBaseItem item, FilePath[] previewPaths, bool autohidePreviews, bool removeOldPreviews)
		{
			Item = item;
			PreviewPaths = previewPaths;
			AutohidePreviews = autohidePreviews;
			RemoveOldPreviews = removeOldPreviews;
		}
	}
}
