/*
 * Shows one DC product file in the files list, exposing its resource package and a GroupName taken
 * from that package's name at construction. RefreshIsMatchedProperty lets the containing list
 * raise a match-status change without a model event.
 */
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.ViewModels
{
    internal class DCWebProductFileViewModel : WebProductFileViewModelBase
    {
        internal IDCWebProductFile DCProductFile
        {
            get { return (IDCWebProductFile)mProductFile; }
        }
        internal IDCResourcePackage DCResourcePackage
        {
            get { return DCProductFile.DCResourcePackage; }
        }
        public string GroupName { get; private set; }

        public DCWebProductFileViewModel(IDCWebProductFile productFile,
                        WebProductDetailsFilesViewModelBase containingVM)
            : base(productFile, containingVM)
        {
            // GroupName is set once here, so a later change to the package name is not reflected.
            GroupName = productFile.DCResourcePackage.Name;
        }
        internal void RefreshIsMatchedProperty()
        {
            OnPropertyChanged(() => IsMatchedToPhysicalFile);
        }
    }
}
