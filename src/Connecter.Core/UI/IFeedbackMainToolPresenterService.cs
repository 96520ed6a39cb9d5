/*
 * Extends the preview tool presenter with a format check and a Show method that takes an item.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
	public interface IFeedbackMainToolPresenterService : IPreviewToolPresenterService
	{
		bool CanShow(FileExtension format);
		void Show(IBaseItem item);
	}
}
