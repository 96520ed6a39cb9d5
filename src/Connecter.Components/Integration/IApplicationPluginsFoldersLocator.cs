/*
 * Contract that yields candidate plugin folders for an application.
 */
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Components.Integration
{
    internal interface IApplicationPluginsFoldersLocator
    {
        IEnumerable<DirectoryPath> Locate();
    }
}
