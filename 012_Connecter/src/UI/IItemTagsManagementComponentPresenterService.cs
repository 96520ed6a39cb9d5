using System.Windows;
using Connecter.IO;
using Connecter.Logging;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
    /// <summary>
    /// Opens the tag management component.
    /// </summary>
    public interface IItemTagsManagementComponentPresenterService
    {
        void Show();
    }
}
