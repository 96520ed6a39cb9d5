/*
 * Contract for a service that shows the item tags management component.
 */
using System.Windows;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
    public interface IItemTagsManagementComponentPresenterService
    {
        void Show();
    }
}
