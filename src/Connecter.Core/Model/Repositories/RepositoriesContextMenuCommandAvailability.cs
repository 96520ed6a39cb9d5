/*
 * Two-state availability for repository context menu commands: available or not available.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Model.Repositories
{
    public enum RepositoriesContextMenuCommandAvailability
    {
        Available,
        NotAvailable
    }
}
