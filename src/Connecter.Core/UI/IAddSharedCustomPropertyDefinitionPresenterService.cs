/*
 * Declares a presenter with two ways to open: a plain Show, and ShowForUpdate, which receives an
 * existing definition.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
	public interface IAddSharedCustomPropertyDefinitionPresenterService : IDispatcherObject<IAddSharedCustomPropertyDefinitionPresenterService>
	{
		void Show();
		void ShowForUpdate(ISharedCustomPropertyDefinition definition);
	}
}
