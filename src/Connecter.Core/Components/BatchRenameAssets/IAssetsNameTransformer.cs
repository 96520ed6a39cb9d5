/*
 * Applies name changes to assets asynchronously from a shared transform context.
 */
using System.Threading.Tasks;

namespace Connecter.Components.BatchRenameAssets
{
	public interface IAssetsNameTransformer
    {
		Task TransformAsync(AssetsNameTransformContext context);
    }
}
