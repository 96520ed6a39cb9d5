/*
 * Applies one synchronous name change to a transform context.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public interface INameTransformer
	{
		void Transform(AssetsNameTransformContext context);
	}
}
