/*
 * Exposes the tool plugins as a read-only sequence of IToolPlugin.
 */
using System.Collections.Generic;

namespace Connecter.Extensibility
{
	public interface IToolPluginsRegistry
    {
        IEnumerable<IToolPlugin> Plugins { get; }
	}
}
