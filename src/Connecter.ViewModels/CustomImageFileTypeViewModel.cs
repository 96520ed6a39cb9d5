/*
 * A removable custom image file type whose Remove command asks the owning settings view model to
 * take it off the custom image list.
 */
namespace Connecter.ViewModels
{
    class CustomImageFileTypeViewModel : CustomFiletypeViewModelBase
    {
        protected override void RemoveAction()
        {
            mContainingVM.RemoveCustomImageFiletype(this);
        }

        public CustomImageFileTypeViewModel(string ext, ApplicationSettingsFiletypesViewModel containingVM)
            : base(ext, containingVM)
        {
        }
    }
}
