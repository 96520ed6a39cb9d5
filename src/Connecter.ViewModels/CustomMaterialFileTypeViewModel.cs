/*
 * A removable custom material file type whose Remove command asks the owning settings view model
 * to take it off the material list.
 */
namespace Connecter.ViewModels
{
    class CustomMaterialFileTypeViewModel : CustomFiletypeViewModelBase
    {

        protected override void RemoveAction()
        {
            mContainingVM.RemoveCustomMaterialFiletype(this);
          
        }

        public CustomMaterialFileTypeViewModel(string ext, ApplicationSettingsFiletypesViewModel containingVM)
            : base(ext, containingVM)
        {
        }
    }
}
