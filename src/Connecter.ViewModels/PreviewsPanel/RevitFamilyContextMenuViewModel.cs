/*
 * Context menu for a single family, holding only the load-into-project command. Its Revit service,
 * dialog and notification queue all come from the family's Parent, so that parent must be set
 * before this menu is built.
 */
namespace Connecter.ViewModels.PreviewsPanel
{
    internal class RevitFamilyContextMenuViewModel : CommonContextMenuViewModel
    {
        public RevitFamilyContextMenuViewModel(RevitFamilyViewModel revitFamilyViewModel)
            : base(new object[]
                   {
                       new LoadFamiliesInProjectContextMenuCommand(revitFamilyViewModel,
                                                                   revitFamilyViewModel.Parent.RevitService,
                                                                   revitFamilyViewModel.Parent.MultiButtonDialog,
                                                                   revitFamilyViewModel.Parent.PopupNotificationsQueue)
                   })
        {
        }
    }
}
