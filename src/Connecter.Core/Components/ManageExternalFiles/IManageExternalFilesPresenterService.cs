/*
 * Dialog presenter for managing external files, with an extension check and a Show call taking
 * parameters.
 */
using Connecter.IO;
using Connecter.UI;

namespace Connecter.Components.ManageExternalFiles
{
	public interface IManageExternalFilesPresenterService : IDispatcherObject<IManageExternalFilesPresenterService>, IDialogPresenterService
	{
		bool SupportsExtension(FileExtension fileExtension);
		
		void Show(ManageExternalFilesParams prms);
	}
}
