/*
 * A batch rename view model that is initialized with the assets to rename.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.BatchRenameAssets
{
    public interface IBatchRenameAssetsViewModel
    {
        void Initialize(IEnumerable<IBaseItem> assets);
    }
}
