/*
 * A removable custom file type in the "other" group whose Remove command calls the owning view
 * model's RemoveOtherFiletype.
 */
namespace Connecter.ViewModels
{
    class CustomOtherFileTypeViewModel : CustomFiletypeViewModelBase
    {
        protected override void RemoveAction()
        {
            mContainingVM.RemoveOtherFiletype(this);
        }

        public CustomOtherFileTypeViewModel(string ext, ApplicationSettingsFiletypesViewModel containingVM)
            : base(ext, containingVM)
        {
        }
    }
}
