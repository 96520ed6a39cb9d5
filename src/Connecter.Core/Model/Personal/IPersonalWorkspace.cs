/*
 * A personal workspace that is a file-system workspace and also lists its database details.
 */
using System.Collections.Generic;

namespace Connecter.Model.Personal
{
    public interface IPersonalWorkspace : IFileSystemWorkspace
    {
        IEnumerable<WorkspaceDatabaseDetails> DatabaseDetailsList { get; }
    }
}
