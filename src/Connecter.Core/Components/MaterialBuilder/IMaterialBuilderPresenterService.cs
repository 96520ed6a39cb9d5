/*
 * Preview tool presenter that opens the material builder with given parameters.
 */
namespace Connecter.Components.MaterialBuilder
{
	public interface IMaterialBuilderPresenterService : IPreviewToolPresenterService
	{
		void Open(OpenMaterialBuilderParams prms);
	}
}
