/*
 * Derives from the custom model type but overrides RemoveAction, so its Remove command calls the
 * video removal method instead of the model one.
 */
namespace Connecter.ViewModels
{
    class CustomVideoFileTypeViewModel : CustomModelFileTypeViewModel
    {
        protected override void RemoveAction()
        {
            mContainingVM.RemoveCustomVideoFiletype(this);
        }

        public CustomVideoFileTypeViewModel(string ext, ApplicationSettingsFiletypesViewModel containingVM)
            : base(ext, containingVM)
        {
        }
    }
}
