/*
 * A removable custom model file type whose Remove command asks the owning settings view model to
 * take it off the model list.
 */
namespace Connecter.ViewModels
{
    internal class CustomModelFileTypeViewModel : CustomFiletypeViewModelBase
    {
        protected override void RemoveAction()
        {
            mContainingVM.RemoveCustomModelFiletype(this);
        }

        public CustomModelFileTypeViewModel(string ext, ApplicationSettingsFiletypesViewModel containingVM)
            : base(ext, containingVM)
        {
        }
    }
}
