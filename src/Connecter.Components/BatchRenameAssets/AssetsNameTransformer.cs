/*
 * Renames run as one fixed pipeline: replace, remove, add, numbering, case and clean-up. The steps
 * are applied in that order to the same context on a thread-pool task, so each sees the name left
 * by the one before. The list is filled once in the constructor, and under the Shared policy one
 * instance serves every importer.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Components.BatchRenameAssets
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAssetsNameTransformer))]
    public class AssetsNameTransformer : IAssetsNameTransformer
    {
        List<INameTransformer> transformers;
        
        [ImportingConstructor]
        public AssetsNameTransformer()
        {            
            transformers = new List<INameTransformer>();

            transformers.Add(new AssetsNameTransformerReplace());
            transformers.Add(new AssetsNameTransformerRemove());
            transformers.Add(new AssetsNameTransformerAdd());
            transformers.Add(new AssetsNameTransformerNumbering());
            transformers.Add(new AssetsNameTransformerCase());
            transformers.Add(new AssetsNameTransformerCleanUp());
        }

        public Task TransformAsync(AssetsNameTransformContext context)
        {
            return Task.Run(() =>
            {
                foreach (var transformer in transformers)
                {
                    transformer.Transform(context);
                }
            });            
        }
    }
}
