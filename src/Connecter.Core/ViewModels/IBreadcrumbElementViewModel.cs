/*
 * A breadcrumb element whose visibility in the UI can be toggled.
 */
namespace Connecter.ViewModels
{
    public interface IBreadcrumbElementViewModel
    {
        bool IsHiddenInUI { get; set; }
    }
}
