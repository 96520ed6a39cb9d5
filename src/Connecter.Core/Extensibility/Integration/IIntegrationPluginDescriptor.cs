using System;
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Extensibility.Integration
{
    /// <summary>
    /// Display data for an integration plugin, including log files the user can open.
    /// </summary>
    public interface IIntegrationPluginDescriptor
    {
        String DisplayName { get; }
        
        Double DisplayOrderingPriority { get; }
        
        IEnumerable<FilePath> Logs { get; }
    }
}
