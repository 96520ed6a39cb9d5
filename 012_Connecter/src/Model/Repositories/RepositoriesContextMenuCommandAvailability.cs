using Connecter.Commands;
using Connecter.Data;
using Connecter.IO;
using Connecter.Logging;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Systems.FileSystem;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// Repository commands have no Disabled state, unlike item commands.
    /// </summary>
    public enum RepositoriesContextMenuCommandAvailability
    {
        Available,
        NotAvailable
    }
}
