/*
 * An image comparer initialized with the two items to compare.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.ImageComparer
{
    public interface IImageComparerViewModel
    {
        void InitializeViewModel(IBaseItem firstItem, IBaseItem secondItem);
    }
}
