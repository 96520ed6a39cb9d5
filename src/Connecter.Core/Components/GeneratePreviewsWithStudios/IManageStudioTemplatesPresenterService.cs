/*
 * Presenter that shows the template management view for a given set of templates.
 */
using System.Collections.Generic;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IManageStudioTemplatesPresenterService : IDispatcherObject<IManageStudioTemplatesPresenterService>
	{
		void Show(IEnumerable<IRenderWithStudioTemplate> templates);
	}
}
