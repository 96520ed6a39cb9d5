/*
 * Carries the installations to uninstall; the single-installation constructor wraps its argument
 * in a one-element array so the action always gets a sequence.
 */
using System.Collections.Generic;

namespace Connecter.Components.Integration.InstallerActions
{
    internal class UninstallPluginFromApplicationActionParams
    {
        public IEnumerable<PluginInstallationInfo> Installations { get; private set; }

        public UninstallPluginFromApplicationActionParams(PluginInstallationInfo installation)
            : this(new[] { installation })
        {
        }

        public UninstallPluginFromApplicationActionParams(IEnumerable<PluginInstallationInfo> installations)
        {
            Installations = installations;
        }
    }
}
