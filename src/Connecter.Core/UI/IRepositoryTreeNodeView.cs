/*
 * Repository tree node view contract that exposes its repository, name and kind flags. Edit mode
 * can be set directly, while busy and deleting state are set through methods.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
	public interface IRepositoryTreeNodeView
	{
		IRepository Repository { get; }
		string Name { get; }
		bool IsUserRoot { get; }
		bool IsCloudFolder { get; }
		bool IsSelected { get; }
		bool IsInEditMode { get; set; }

		void SetIsBusy(bool value);
		void SetIsDeleting(bool value, bool includeChildren);
		void CreateNewRepositoryInFS();
	}
}
